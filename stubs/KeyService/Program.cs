// Stand-in for the USB key's local service (a device), see README.md. One native executable:
//   (no arguments) [port]   serve the key on 127.0.0.1, port 61231 by default
//   install [dir]           install it, register its service and start it
//   uninstall               stop it and remove it
//   [/u] DIR/CnRenlera.Pub.WinService.exe   as InstallUtil.exe: (un)register the service
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace KeyService
{
    public static class Program
    {
        private const string ServerExe = "CnRenlera.Pub.WebSocketServer.exe";
        private const string ServiceExe = "CnRenlera.Pub.WinService.exe";
        private const string InstallKey = @"Software\Renlera\Renlera_Ikey";
        private const string ServiceKey = @"SYSTEM\CurrentControlSet\Services\Renlera_Ikey_Service";
        private const string InstallerVer = "1.0.0.0";

        public static int Main(string[] args)
        {
            string here = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            string command = args.Length > 0 ? args[0] : "";
            if (command == "install")
            {
                return Install(Path.Combine(here, ServerExe), args.Length > 1 ? Path.GetFullPath(args[1]) : DefaultDir());
            }
            if (command == "uninstall")
            {
                return Uninstall();
            }
            if (command == "/u" || command.EndsWith(ServiceExe))
            {
                return Register(command == "/u" ? null : command);
            }
            KeyServer server = new KeyServer(Path.Combine(here, "card.txt"));
            server.Start(command.Length > 0 ? int.Parse(command) : 61231);
            Console.WriteLine("卡控件服务已启动, 读卡器: " + Path.Combine(here, "card.txt"));
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static string DefaultDir()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Renlera_Ikey");
        }

        /// <summary>
        /// Unless it is installed already: copies the executable in as the server, the service and
        /// InstallUtil.exe, writes what the helper reads and starts the service.
        /// </summary>
        private static int Install(string self, string dir)
        {
            string installed = InstalledDir();
            if (File.Exists(installed + ServerExe))
            {
                Console.WriteLine("卡控件已安装在 " + installed);
                return 0;
            }
            Directory.CreateDirectory(dir);
            foreach (string name in new string[] { ServerExe, ServiceExe, "InstallUtil.exe" })
            {
                File.Copy(self, Path.Combine(dir, name), true);
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(InstallKey))
            {
                key.SetValue("InstallPath", dir + Path.DirectorySeparatorChar);
                key.SetValue("InstallerVer", InstallerVer);
            }
            Register(Path.Combine(dir, ServiceExe));
            ProcessStartInfo psi = new ProcessStartInfo(Path.Combine(dir, ServerExe));
            psi.UseShellExecute = false;
            psi.WorkingDirectory = dir;
            Process.Start(psi);
            Console.WriteLine("卡控件已安装到 " + dir);
            return 0;
        }

        private static int Uninstall()
        {
            foreach (Process p in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ServerExe)))
            {
                p.Kill();
                p.WaitForExit();
            }
            Register(null);
            string dir = InstalledDir();
            Registry.LocalMachine.DeleteSubKeyTree(InstallKey, false);
            if (dir.Length > 0 && Directory.Exists(dir))
            {
                Directory.Delete(dir, true);
            }
            Console.WriteLine("卡控件已卸载");
            return 0;
        }

        private static string InstalledDir()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(InstallKey))
            {
                return key == null ? "" : Convert.ToString(key.GetValue("InstallPath"));
            }
        }

        /// <summary>
        /// Registers the service for the server beside serviceExe, or removes it when serviceExe
        /// is null.
        /// </summary>
        private static int Register(string serviceExe)
        {
            if (serviceExe == null)
            {
                Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
                Console.WriteLine("服务已卸载");
                return 0;
            }
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(ServiceKey))
            {
                key.SetValue("ImagePath", Path.Combine(Path.GetDirectoryName(serviceExe), ServerExe));
            }
            Console.WriteLine("服务已安装");
            return 0;
        }
    }
}
