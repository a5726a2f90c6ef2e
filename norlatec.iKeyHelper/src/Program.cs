/*
 * Starts the helper. With -restartServer it only restarts or reinstalls the background service,
 * shows the outcome and exits. Otherwise a named mutex on the product name keeps one form running,
 * and a later launch brings that form forward instead. -autoRun opens the form minimised and makes
 * a duplicate launch exit silently.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.Runtime.InteropServices;

namespace norlatec.iKeyHelper
{
    static class Program
    {
        [DllImport("User32.dll")]
        private static extern bool ShowWindowAsync(int hWnd, int cmdShow);
        [DllImport("User32.dll")]
        private static extern int FindWindow(string lpClassName,
        string lpWindowName);
        [DllImport("User32")]
        private static extern int SetForegroundWindow(int hwnd);
        private const int SW_NORMAL = 1;

        [STAThread]
        private static void Main(string[] args)
        {
            bool start_with_windows = false;
            if (args != null && args.Length > 0)
            {
                foreach (var arg in args)
                {
                    // -restartServer acts as soon as it is found, so later arguments are ignored.
                    if ("-restartServer".Equals(arg))
                    {
                        var iKeyUtil = new IKeyUtil();
                        MessageBox.Show(iKeyUtil.RestartServer(true) ? "重启服务成功!" : "重启服务失败!");
                        return;
                    }
                    else if ("-autoRun".Equals(arg))
                    {
                        start_with_windows = true;
                    }
                }
            }
            bool createNew;

            // The mutex is owned for as long as the form runs; createNew is false when another
            // process already holds a mutex of this name.
            using (var mutex = new Mutex(true, Application.ProductName, out createNew))
            {
                if (createNew)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    var mainForm = new HelperMainForm(start_with_windows);
                    if (start_with_windows)
                    {
                        mainForm.WindowState = FormWindowState.Minimized;
                    }
                    Application.Run(mainForm);
                }
                else
                {
                    if (!start_with_windows)
                    {
                        // The running form is found by its fixed window title, so a changed
                        // caption makes this lookup fail.
                        int hWnd = FindWindow(null, "中国国际贸易单一窗口助手");
                        if (hWnd > 0)
                        {
                            // SW_NORMAL restores a minimised window.
                            ShowWindowAsync(hWnd, SW_NORMAL);
                            SetForegroundWindow(hWnd);
                        }
                    }
                    Environment.Exit(0);
                }
            }
        }

    }
}
