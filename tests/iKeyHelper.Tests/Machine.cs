using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace iKeyHelper.Tests
{
    /// <summary>
    /// Sets up what the helper reads from this machine: Mono's registry, the key stand-in.
    /// </summary>
    public static class Machine
    {
        public static readonly string ChromeExe = Path.Combine(Path.GetTempPath(), "ikey-tests", "chrome.exe");
        public static readonly string KeyDir = Path.Combine(Path.GetTempPath(), "ikey-tests", "Renlera_Ikey");
        public static readonly string StubsLog = Path.Combine(Path.GetTempPath(), "ikey-tests", "stubs.log");

        static Machine()
        {
            // The Windows shell stand-ins, as the start command puts them first on PATH.
            Environment.SetEnvironmentVariable("PATH", Ui.Repo("stubs", "bin") + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("STUBS_LOG", StubsLog);
            Directory.CreateDirectory(Path.GetDirectoryName(ChromeExe));
            // xunit's AppDomain gives BaseDirectory without its trailing separator, and NetUtil
            // joins the certificate names straight to it.
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            foreach (string name in new[] { "renlera.pfx", "renlera.cer" })
            {
                File.Copy(Path.Combine(dir, name), dir + name, true);
            }
        }

        /// <summary>
        /// The PC as the jobs find it: Windows 10, a supported Chrome, no scene saved, no update
        /// server.
        /// </summary>
        public static void Standard()
        {
            File.Delete(AppDomain.CurrentDomain.BaseDirectory + "scene.dat");
            Windows(10, 0, "Professional");
            Chrome("120.0.6099.110");
            Ui.Setting("IKeyHelperCheckUpdateUrl", "");
            Ui.Setting("IKeyCheckUpdateUrl", "");
        }

        public static string Log()
        {
            return File.Exists(StubsLog) ? File.ReadAllText(StubsLog) : "";
        }

        public static void Windows(int major, int minor, string edition)
        {
            using (var k = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                k.SetValue("CurrentMajorVersionNumber", major);
                k.SetValue("CurrentMinorVersionNumber", minor);
                k.SetValue("EditionID", edition);
                k.SetValue("CSDVersion", "");
            }
        }

        /// <summary>
        /// A Chrome registered as Windows' installer does it, or none.
        /// </summary>
        public static void Chrome(string version)
        {
            const string menu = @"SOFTWARE\Clients\StartMenuInternet\Google Chrome";
            const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\Google Chrome";
            Registry.LocalMachine.DeleteSubKeyTree(menu, false);
            Registry.LocalMachine.DeleteSubKeyTree(uninstall, false);
            if (version == null)
            {
                return;
            }
            File.WriteAllText(ChromeExe, "");
            Registry.LocalMachine.CreateSubKey(menu + @"\shell\open\command").SetValue("", "\"" + ChromeExe + "\"");
            using (var k = Registry.LocalMachine.CreateSubKey(uninstall))
            {
                k.SetValue("DisplayIcon", ChromeExe + ",0");
                k.SetValue("DisplayVersion", version);
            }
        }

        public static void KeyStub(params string[] args)
        {
            var psi = new ProcessStartInfo(Ui.Repo("stubs", "KeyService", "bin", "Debug", "net48", "CnRenlera.Pub.WebSocketServer.exe"), string.Join(" ", args));
            psi.UseShellExecute = false;
            using (var p = Process.Start(psi))
            {
                p.WaitForExit();
            }
        }

        /// <summary>
        /// The key control installed afresh with its service running, and a card in the reader or
        /// not.
        /// </summary>
        public static void InstallKey(string card)
        {
            KeyStub("uninstall");
            KeyStub("install", KeyDir);
            InsertCard(card);
            // The service listens once its process is up.
            for (int i = 0; i < 100 && !Listening(); i++) System.Threading.Thread.Sleep(100);
        }

        public static void InsertCard(string card)
        {
            string file = Path.Combine(KeyDir, "card.txt");
            if (card == null) File.Delete(file); else File.WriteAllText(file, card);
        }

        public static bool Listening()
        {
            try
            {
                new System.Net.Sockets.TcpClient("127.0.0.1", 61231).Close();
                return true;
            }
            catch (System.Net.Sockets.SocketException)
            {
                return false;
            }
        }

        public static void StopKeyService()
        {
            foreach (var p in Process.GetProcessesByName("CnRenlera.Pub.WebSocketServer"))
            {
                p.Kill();
                p.WaitForExit();
            }
        }
    }
}
