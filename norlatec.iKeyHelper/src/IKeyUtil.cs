/*
 * Controls the local background service named in configuration. It can restart that service and,
 * when asked, uninstall and reinstall it with InstallUtil.exe from the install folder stored in
 * the registry. RestartServer kills the service's processes, stops the service and starts it
 * again. After a failed start it runs an uninstall and then an install, followed by one recursive
 * call with reinstall turned off, which starts the fresh service. The remaining methods only read:
 * the registry install path and installer version, the files in the install folder, and the
 * service's status.
 */
using System;
using System.IO;
using System.ServiceProcess;
using Renlera.PreInput.Utils.helper;
using Microsoft.Win32;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace norlatec.iKeyHelper
{
    public class IKeyUtil
    {
        LoggerHelper logger = new LoggerHelper(typeof(IKeyUtil), "IKeyHelper");

        /// <summary>
        /// Returns true only when Start succeeds. With bTryReInstallServer false nothing is
        /// reinstalled: a failed start returns false, and a service that is not installed also ends
        /// in false.
        /// </summary>
        public bool RestartServer(Boolean bTryReInstallServer)
        {
            #region
            string serverName = ConfigurationUtil.GetIKeyServerName();
            ServiceController[] services = ServiceController.GetServices();
            Boolean isServiceInstalled = false;
            bool bReInstallServer = false;
            foreach (var service in services)
            {
                // Service names are compared without regard to case.
                if (service.ServiceName.ToLower().Equals(serverName.ToLower()))
                {
                    isServiceInstalled = true;

                    String processName = ConfigurationUtil.GetIKeyProcessName();
                    // The service executable's processes, and then the configured main program's
                    // processes, are killed before the stop request.
                    Process[] processes = Process.GetProcessesByName("CnRenlera.Pub.WinService");
                    if (processes != null || processes.Length > 0)
                    {
                        foreach (Process p in processes)
                        {
                            p.Kill();
                            logger.WriteInfoLog("RestartServer->服务进程关闭! ProcessID=" + p.Id + ",ProcessName=" + p.ProcessName);
                        }
                    }
                    processes = Process.GetProcessesByName(processName);
                    if (processes != null || processes.Length > 0)
                    {
                        foreach (Process p in processes)
                        {
                            p.Kill();
                            logger.WriteInfoLog("RestartServer->主程序进程关闭! ProcessID=" + p.Id + ",ProcessName=" + p.ProcessName);
                        }
                    }

                    //不管3721直接先结束，不成功再说
                    try
                    {
                        service.Stop();
                        // Stop only asks the service to stop, and Start fails until it has.
                        service.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                    }
                    catch
                    {

                    }
                    // Errors from Stop and from the 30-second wait are swallowed above, so the
                    // outcome rests on Start alone.
                    try
                    {
                        service.Start();
                        logger.WriteInfoLog("RestartServer->服务重启成功~");
                        return true;
                    }
                    catch (Exception ex)
                    {
                        logger.WriteErrLog("RestartServer->服务重启失败!" + ex.Message, ex);
                        if (!bTryReInstallServer)
                        {
                            return false;
                        }
                        // With reinstall allowed, the loop ends and the uninstall below runs,
                        // because isServiceInstalled is still true.
                        bReInstallServer = true;
                        break;
                    }
                }
            }
            //重新启动失败，先马上尝试重新安装服务
            RegUtil ru = new RegUtil();
            // The path is joined to file names without a separator, so the stored value must end
            // with one; e.g. C:\Tools\ gives C:\Tools\InstallUtil.exe.
            String path = ru.Get_HKCU_HKLM_Value(@"Software\Renlera\Renlera_Ikey", "InstallPath");
            // Any text on standard error counts as a failed uninstall and ends the restart with
            // false. A clean run clears isServiceInstalled, so the install step below follows.
            if (bReInstallServer)
            {
                if (path != null && path.Trim().Length > 0)
                {
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = false;
                    psi.FileName = path + "InstallUtil.exe";
                    // /u tells InstallUtil to uninstall the quoted service executable; without it,
                    // the same tool installs it below.
                    psi.Arguments = " /u \"" + path + "CnRenlera.Pub.WinService.exe\"";
                    Process pc = Process.Start(psi);
                    // Standard output is read in the background while standard error is read
                    // here, so neither pipe fills and stops the tool.
                    Task<String> outTask = pc.StandardOutput.ReadToEndAsync();
                    String sErr = pc.StandardError.ReadToEnd();
                    pc.WaitForExit();
                    pc.Dispose();
                    if (sErr != null && sErr.Trim().Length > 0)
                    {
                        logger.WriteInfoLog("RestartServer->服务卸载报错:" + sErr);
                        return false;
                    }
                    else
                    {
                        String sOut = outTask.Result;
                        logger.WriteInfoLog("RestartServer->服务卸载成功." + sOut);
                        isServiceInstalled = false;
                    }
                }
            }
            // Reached for a service that was never found or was just uninstalled; a missing or
            // blank install path skips this block and the method returns false.
            if (!isServiceInstalled && bTryReInstallServer)
            {
                if (path != null && path.Trim().Length > 0)
                {
                    System.Diagnostics.ProcessStartInfo psi = new System.Diagnostics.ProcessStartInfo();
                    psi.RedirectStandardOutput = true;
                    psi.RedirectStandardError = true;
                    psi.WindowStyle = ProcessWindowStyle.Hidden;
                    psi.CreateNoWindow = true;
                    psi.UseShellExecute = false;
                    psi.FileName = path + "InstallUtil.exe";
                    psi.Arguments = "\"" + path + "CnRenlera.Pub.WinService.exe\"";
                    Process pc = Process.Start(psi);
                    Task<String> outTask = pc.StandardOutput.ReadToEndAsync();
                    String sErr = pc.StandardError.ReadToEnd();
                    pc.WaitForExit();
                    pc.Dispose();
                    if (sErr != null && sErr.Trim().Length > 0)
                    {
                        logger.WriteInfoLog("RestartServer->服务安装报错:" + sErr);
                        return false;
                    }
                    else
                    {
                        String sOut = outTask.Result;
                        logger.WriteInfoLog("RestartServer->服务安装/重新安装成功!" + sOut);
                        // The recursive call passes false, so it only restarts the new service and
                        // can never reinstall again, which keeps the depth at one.
                        return RestartServer(false);
                    }
                }
            }
            return false;
            #endregion
        }

        /// <summary>
        /// Installed means the registry path exists as a folder that contains both the web socket
        /// server executable and the service executable.
        /// </summary>
        public Boolean IsIKeyInstalled()
        {
            RegUtil ru = new RegUtil();
            String path = ru.Get_HKCU_HKLM_Value(@"Software\Renlera\Renlera_Ikey", "InstallPath");
            if (path == null || String.IsNullOrEmpty(path))
            {
                return false;
            }
            if (!Directory.Exists(path))
            {
                return false;
            }
            if (!File.Exists(path + "CnRenlera.Pub.WebSocketServer.exe") || !File.Exists(path + "CnRenlera.Pub.WinService.exe"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the installer version from the same registry key that holds the install path.
        /// </summary>
        public String GetInstallerVersion()
        {
            RegUtil ru = new RegUtil();
            return ru.Get_HKCU_HKLM_Value(@"Software\Renlera\Renlera_Ikey", "InstallerVer");
        }


        /// <summary>
        /// Returns 0 when the service is running or starting and the configured process exists, and
        /// -2 when it is running or starting but that process is missing. Returns -1 when the
        /// service is in any other state, such as stopped, and -3 when no service has the
        /// configured name.
        /// </summary>
        public int IsServiceStatusOK()
        {
            string serverName = ConfigurationUtil.GetIKeyServerName();
            ServiceController[] services = ServiceController.GetServices();
            foreach (var service in services)
            {
                if (service.ServiceName.ToLower().Equals(serverName.ToLower()))
                {
                    if (ServiceControllerStatus.StartPending == service.Status
                        || ServiceControllerStatus.Running == service.Status)
                    {
                        //进程是否真正启动
                        string processName = ConfigurationUtil.GetIKeyProcessName();
                        Process[] Processes = Process.GetProcessesByName(processName);
                        if (Processes == null || Processes.Length == 0)
                        {
                            return -2;
                        }
                        return 0;
                    }
                    else
                    {
                        return -1;
                    }
                }
            }
            return -3;
        }
    }
}
