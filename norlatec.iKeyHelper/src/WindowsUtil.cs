/*
 * Reports the Windows name, service pack, bitness and primary screen sizes, and removes a
 * ClickOnce install. The removal kills dfsvc processes, runs an uninstall command line, clears the
 * online app cache and the Apps\2.0 folder, and deletes the Start menu and desktop shortcuts. Most
 * cleanup steps catch their own exceptions and log them to the IKeyHelper log. They report failure
 * through a false return or not at all, so a caller can run every step in turn.
 */
using Renlera.PreInput.Utils.helper;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace norlatec.iKeyHelper
{
    /// <summary>
    /// 系统信息及ClickOnce(专业版)环境清理
    /// </summary>
    public class WindowsUtil
    {
        private LoggerHelper logger = new LoggerHelper(typeof(WindowsUtil), "IKeyHelper");

        /// <summary>
        /// Shortcuts are matched with this display name as a file-name prefix.
        /// </summary>
        private const string ClickOnceName = "电子口岸预录入客户端";

        /// <summary>
        /// 当前系统名称,与配置中的名称一致,例如"Windows 7"; 其他系统返回其自身的版本字符串.
        /// </summary>
        public String getCurrWindowsVersion()
        {
            // Starts from the version the runtime reports; the registry values below replace it
            // when present.
            Version ver = Environment.OSVersion.Version;
            String edition = "";
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // Without the CurrentVersion key on a non-NT platform, the runtime's own version
                // string is returned unchanged.
                if (key == null && Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    return Environment.OSVersion.VersionString;
                }
                if (key != null)
                {
                    // Windows 10 reports 6.2 through Environment.OSVersion, so the registry decides.
                    object major = key.GetValue("CurrentMajorVersionNumber");
                    String current = Convert.ToString(key.GetValue("CurrentVersion"));
                    if (major != null)
                    {
                        // These values are DWORDs, so Convert.ToInt32 turns 10 and 0 into version
                        // 10.0; a missing minor converts from null to 0.
                        ver = new Version(Convert.ToInt32(major), Convert.ToInt32(key.GetValue("CurrentMinorVersionNumber")));
                    }
                    else if (current.Length > 0)
                    {
                        // Older systems keep CurrentVersion as a string such as "6.1", which
                        // Version parses to major 6, minor 1.
                        ver = new Version(current);
                    }
                    edition = Convert.ToString(key.GetValue("ProductName")) + " " + Convert.ToString(key.GetValue("EditionID"));
                }
            }
            // The key is built from major and minor only, so 6.1.7601 gives "6.1" and the name
            // "Windows 7".
            switch (ver.Major + "." + ver.Minor)
            {
                case "10.0": return "Windows 10";
                case "6.3": return "Windows 8.1";
                case "6.2": return "Windows 8";
                case "6.1": return "Windows 7";
                case "6.0": return "Windows Vista";
                case "5.1":
                case "5.2":
                    // Both 5.1 and 5.2 count as XP. The edition is Home only when ProductName or
                    // EditionID contains "Home" in any letter case. The edition string is empty
                    // when the registry key was missing, which gives Professional.
                    return edition.IndexOf("Home", StringComparison.OrdinalIgnoreCase) >= 0 ? "Windows XP Home Edition" : "Windows XP Professional";
            }
            return Environment.OSVersion.VersionString;
        }

        /// <summary>
        /// 当前系统的补丁包,例如"Service Pack 1"
        /// </summary>
        public String getCurrWindowsServicePack()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                String sp = key == null ? "" : Convert.ToString(key.GetValue("CSDVersion"));
                // An empty or absent CSDVersion falls back to the runtime's ServicePack string.
                return sp.Length > 0 ? sp : Environment.OSVersion.ServicePack;
            }
        }

        /// <summary>
        /// 系统位数:"64"或"32"
        /// </summary>
        public String Detect3264()
        {
            return Environment.Is64BitOperatingSystem ? "64" : "32";
        }

        /// <summary>
        /// 主屏工作区大小(不含任务栏)
        /// </summary>
        public Size WorkingArea
        {
            get { return Screen.PrimaryScreen.WorkingArea.Size; }
        }

        /// <summary>
        /// 主屏分辨率
        /// </summary>
        public Size DesktopArea
        {
            get { return Screen.PrimaryScreen.Bounds.Size; }
        }

        /// <summary>
        /// 结束所有dfsvc进程,有进程未能结束时返回false.
        /// </summary>
        public bool KillDfsvc()
        {
            // A failure on one process is logged and turns the result false, but the loop goes on
            // with the rest.
            bool ok = true;
            foreach (Process p in Process.GetProcessesByName("dfsvc"))
            {
                try
                {
                    p.Kill();
                    p.WaitForExit(5000);
                }
                catch (Exception ex)
                {
                    logger.WriteErrLog("KillDfsvc->" + ex.Message, ex);
                    ok = false;
                }
            }
            return ok;
        }

        /// <summary>
        /// 执行卸载命令行(程序,然后是参数)并等待结束; 出错只记日志,由调用方继续清理.
        /// </summary>
        public void UninstallClickOnce(String uninstallString)
        {
            try
            {
                // A null argument throws here and, like a program that can't start, is only logged
                // by the catch below.
                String cmd = uninstallString.Trim();
                String program;
                String args = "";
                // A quoted program ends at the next quote, otherwise at the first space. For
                // example, "C:\A B\x.exe" /u gives program C:\A B\x.exe and args /u, and
                // rundll32.exe dfshim.dll,X gives program rundll32.exe and args dfshim.dll,X. With
                // no closing quote or no space, the whole line stripped of quotes is the program.
                int p = cmd.StartsWith("\"") ? cmd.IndexOf('"', 1) : cmd.IndexOf(' ');
                if (p < 0)
                {
                    program = cmd.Trim('"');
                }
                else
                {
                    program = cmd.Substring(0, p).Trim('"');
                    args = cmd.Substring(p + 1).Trim();
                }
                logger.WriteInfoLog("UninstallClickOnce->" + program + " " + args);
                RunAndWait(program, args);
            }
            catch (Exception ex)
            {
                logger.WriteErrLog("UninstallClickOnce->" + uninstallString, ex);
            }
        }

        /// <summary>
        /// 清理ClickOnce在线应用缓存,失败时返回false.
        /// </summary>
        public bool CleanOnlineAppCache()
        {
            try
            {
                // Only exit code 0 counts as cleaned; a launch failure is logged and also gives
                // false.
                return RunAndWait("rundll32.exe", "dfshim.dll CleanOnlineAppCache") == 0;
            }
            catch (Exception ex)
            {
                logger.WriteErrLog("CleanOnlineAppCache->", ex);
                return false;
            }
        }

        /// <summary>
        /// 清空ClickOnce应用目录(LocalApplicationData\Apps\2.0),有内容未能删除时返回false.
        /// </summary>
        public bool DeleteClickOnceApps()
        {
            String dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", "2.0");
            // No Apps\2.0 folder means nothing to clear, so this counts as success.
            if (!Directory.Exists(dir))
            {
                return true;
            }
            // Each entry has its own try, so one locked file doesn't stop the others; the result
            // comes from listing the folder again afterwards.
            foreach (String path in Directory.GetFileSystemEntries(dir))
            {
                try
                {
                    if (Directory.Exists(path))
                    {
                        Directory.Delete(path, true);
                    }
                    else
                    {
                        File.Delete(path);
                    }
                }
                catch (Exception ex)
                {
                    logger.WriteErrLog("DeleteClickOnceApps->删除[" + path + "]异常:" + ex.Message, ex);
                }
            }
            return Directory.GetFileSystemEntries(dir).Length == 0;
        }

        /// <summary>
        /// 删除开始菜单中的专业版快捷方式
        /// </summary>
        public void DeleteClickOnceStartMenuIcon()
        {
            // The Start menu is searched in all subfolders, the desktop only at its top level.
            DeleteShortcuts(Environment.GetFolderPath(Environment.SpecialFolder.Programs), SearchOption.AllDirectories);
        }

        /// <summary>
        /// 删除桌面上的专业版快捷方式
        /// </summary>
        public void DeleteClickOnceDesktopIcon()
        {
            DeleteShortcuts(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), SearchOption.TopDirectoryOnly);
        }

        private void DeleteShortcuts(String dir, SearchOption option)
        {
            try
            {
                // An empty path, which GetFolderPath gives for a folder the system doesn't have,
                // is skipped.
                if (dir.Length > 0 && Directory.Exists(dir))
                {
                    // The try wraps the whole loop, so the first file that can't be deleted ends
                    // the search and the rest remain.
                    foreach (String file in Directory.GetFiles(dir, ClickOnceName + "*.appref-ms", option))
                    {
                        File.Delete(file);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.WriteErrLog("DeleteShortcuts->" + dir, ex);
            }
        }

        private int RunAndWait(String program, String args)
        {
            // The program runs with no shell and no window. WaitForExit has no time limit, so a
            // hanging program blocks the caller, and a program that can't start throws to the
            // caller.
            ProcessStartInfo psi = new ProcessStartInfo(program, args);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            using (Process p = Process.Start(psi))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }
    }
}
