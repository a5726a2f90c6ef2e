// Stand-in for the Windows service manager (System.ServiceProcess), built into the helper where
// '$(OS)' != 'Windows_NT'; see README.md. A service is a key under
// HKLM\SYSTEM\CurrentControlSet\Services with an ImagePath, and it is Running while a process
// named after that ImagePath runs.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4
    }

    public class ServiceController
    {
        private const string ServicesKey = @"SYSTEM\CurrentControlSet\Services";
        private readonly string imagePath;

        private ServiceController(string serviceName, string imagePath)
        {
            ServiceName = serviceName;
            this.imagePath = imagePath;
        }

        public string ServiceName { get; private set; }

        public ServiceControllerStatus Status
        {
            // Each read checks the process list afresh and gives only Running or Stopped, where
            // the real class caches Status until Refresh() and can report pending states.
            get { return Processes().Length > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped; }
        }

        public static ServiceController[] GetServices()
        {
            List<ServiceController> list = new List<ServiceController>();
            using (RegistryKey services = Registry.LocalMachine.OpenSubKey(ServicesKey))
            {
                if (services != null)
                {
                    foreach (string name in services.GetSubKeyNames())
                    {
                        using (RegistryKey service = services.OpenSubKey(name))
                        {
                            string imagePath = Convert.ToString(service.GetValue("ImagePath"));
                            if (imagePath.Length > 0)
                            {
                                list.Add(new ServiceController(name, imagePath.Trim('"')));
                            }
                        }
                    }
                }
            }
            return list.ToArray();
        }

        public void Start()
        {
            try
            {
                // Launches the ImagePath directly even if it already runs, where the real Start
                // goes through the service manager.
                ProcessStartInfo psi = new ProcessStartInfo(imagePath);
                psi.UseShellExecute = false;
                psi.WorkingDirectory = Path.GetDirectoryName(imagePath);
                Process.Start(psi);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException("无法启动服务 " + ServiceName + ": " + e.Message, e);
            }
        }

        public void Stop()
        {
            Process[] processes = Processes();
            if (processes.Length == 0)
            {
                throw new InvalidOperationException("服务 " + ServiceName + " 未启动");
            }
            foreach (Process p in processes)
            {
                p.Kill();
                p.WaitForExit();
            }
        }

        /// <summary>
        /// Waits until the service is in the given state, and throws when the time runs out first.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime end = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now >= end)
                {
                    // This throws System.TimeoutException, where the real WaitForStatus throws
                    // System.ServiceProcess.TimeoutException.
                    throw new TimeoutException("服务 " + ServiceName + " 未在时限内达到 " + desiredStatus);
                }
                System.Threading.Thread.Sleep(250);
            }
        }

        private Process[] Processes()
        {
            return Process.GetProcessesByName(Path.GetFileNameWithoutExtension(imagePath));
        }
    }
}
