/*
 * Drives HelperMainForm end to end for updates, downloads, fixes that open pages, and the
 * pro-version repair. Each test gets a fresh WebServer on a free loopback port. The constructor
 * resets the machine with Machine.Standard, empties the shell command log, and points both update
 * settings at this server, which already serves iKeySetup.exe. Tests push buttons, wait with
 * Ui.Check or Dialogs.WaitFor, and then read the item map, the answered dialogs and the logged
 * shell commands. Dispose closes the forms before stopping the server, removes the key service and
 * puts WssHostName back to localhost.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using norlatec.iKeyHelper;
using Xunit;

namespace iKeyHelper.Tests
{
    /// <summary>
    /// Updates, downloads, the fixes that open pages and the pro-version repair, against a local
    /// update server and the Windows shell stand-ins.
    /// </summary>
    public class UpdateTests : IDisposable
    {
        /// <summary>
        /// xunit builds a new instance for each test, so every test has its own server and port.
        /// </summary>
        private readonly WebServer server = new WebServer();
        /// <summary>
        /// Downloads land in the current user's desktop folder, which the constructor creates in
        /// case it is absent.
        /// </summary>
        private readonly string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

        public UpdateTests()
        {
            Machine.Standard();
            // Emptied so that tests comparing the whole log see only their own commands.
            File.Delete(Machine.StubsLog);
            Directory.CreateDirectory(desktop);
            // Set after Machine.Standard, which clears both addresses.
            Ui.Setting("IKeyHelperCheckUpdateUrl", server.Url + "helper.json");
            Ui.Setting("IKeyCheckUpdateUrl", server.Url + "ikey.json");
            // The lock matches the server thread, which reads Files under the same lock.
            lock (server.Files) server.Files["iKeySetup.exe"] = File.ReadAllBytes(Ui.Repo("stubs", "update", "iKeySetup.exe"));
        }

        public void Dispose()
        {
            Ui.CloseForms();
            server.Dispose();
            Machine.KeyStub("uninstall");
            // Restores the host name that one test sets to an unresolvable name.
            Ui.Setting("WssHostName", "localhost");
        }

        [Fact]
        public void ANewerHelperIsDownloadedRunAndTheHelperExits()
        {
            // A separate HOME gives the child process a desktop folder under the temp directory.
            string home = Path.Combine(Path.GetTempPath(), "ikey-tests", "home");
            Directory.CreateDirectory(Path.Combine(home, "Desktop"));
            File.Delete(Path.Combine(home, "Desktop", "iKeyHelperSetup.exe.log"));
            server.Json("helper.json", "{\"UpdateUrl\":\"" + server.Url + "iKeyHelperSetup.exe\",\"Ver\":\"1.2.0.0\",\"Info\":\"新版本\"}");
            lock (server.Files) server.Files["iKeyHelperSetup.exe"] = File.ReadAllBytes(Ui.Repo("stubs", "update", "iKeyHelperSetup.exe"));
            string driver = Ui.Repo("tests", "HelperDriver", "bin", "Debug", "net48", "HelperDriver.exe");
            File.WriteAllText(driver + ".config", File.ReadAllText(Ui.Repo("norlatec.iKeyHelper", "App.config")).Replace("http://127.0.0.1:18231/", server.Url));

            var psi = new ProcessStartInfo("mono", driver + " OK");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["HOME"] = home;
            using (var p = Process.Start(psi))
            {
                // Standard output is read to its end before waiting, so a full pipe cannot block
                // the child.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.Contains("[对话框] 新版本\r\n是否现在下载更新包?", output);
            }
            // The log written beside the downloaded setup shows that the setup was run from the
            // child's desktop.
            Assert.Contains("安装包已运行: " + Path.Combine(home, "Desktop", "iKeyHelperSetup.exe"), File.ReadAllText(Path.Combine(home, "Desktop", "iKeyHelperSetup.exe.log")));
        }

        [Fact]
        public void TheSameVersionIsReportedOnlyWhenAskedAndAServerThatIsDownOrNotJsonBreaksNothing()
        {
            // Ver equals the version the helper reports, and the empty UpdateUrl is never
            // followed.
            server.Json("helper.json", "{\"UpdateUrl\":\"\",\"Ver\":\"1.0.0.0\"}");
            using (var dialogs = new Dialogs())
            {
                var form = Ui.Open();
                // At startup an equal version shows no dialog; only the button reports it.
                Assert.Empty(dialogs.Texts);
                Ui.Click(form, "check_update_btn");
                Assert.Equal("您已经安装了1.0.0.0版本的\"小助手\"程序!\n该版本为当前最新版.", dialogs.WaitFor("最新版"));
                // A fresh FreePort number has no listener, so the request fails and no second
                // dialog appears.
                Ui.Setting("IKeyHelperCheckUpdateUrl", "http://127.0.0.1:" + LibraryTests.FreePort() + "/helper.json");
                Ui.Click(form, "check_update_btn");
                Assert.Single(dialogs.Texts);
                // A proxy's error page, at the start and when asked.
                server.Json("helper.json", "<html>代理错误</html>");
                Ui.Setting("IKeyHelperCheckUpdateUrl", server.Url + "helper.json");
                // A newly opened form runs the startup check against the non-JSON page, and the
                // click checks again; neither adds a dialog.
                Ui.Click(Ui.Open(), "check_update_btn");
                Assert.Single(dialogs.Texts);
            }
        }

        [Theory]
        [InlineData("1.0.1", true, 2, "卡控件有更新,新版本:1.0.1! 请务必使用[一键修复]安装!")]
        [InlineData("1.0.1", false, 1, "卡控件有更新,新版本:1.0.1! 您可以使用[一键修复]安装!")]
        [InlineData("1.0", true, 0, "卡控件安装正常!安装包版本:1.0.0.0版")]
        public void KeyControlUpdatesFollowTheVersionAndForce(string ver, bool force, int flag, string result)
        {
            Machine.InstallKey("42");
            server.Json("ikey.json", "{\"UpdateUrl\":\"" + server.Url + "iKeySetup.exe\",\"Ver\":\"" + ver + "\",\"Info\":\"卡控件更新\",\"Force\":" + force.ToString().ToLower() + "}");
            var form = Ui.Open();
            // Item "13" is waited for as the last item of the check, while item "11" holds the key
            // control result.
            Ui.Check(form, "check_btn", "13");
            Assert.Equal(flag, Ui.Map(form)["11"].ErrorFlag);
            Assert.Equal(result, Ui.Map(form)["11"].Result);
        }

        [Fact]
        public void TheFixDownloadsAndRunsAKeyControlUpdate()
        {
            Machine.InstallKey("42");
            string log = Path.Combine(desktop, "iKeySetup.exe.log");
            File.Delete(log);
            server.Json("ikey.json", "{\"UpdateUrl\":\"" + server.Url + "iKeySetup.exe\",\"Ver\":\"2.0\",\"Info\":\"卡控件更新\",\"Force\":true}");
            var form = Ui.Open();
            Ui.Check(form, "check_btn", "13");
            // Dialogs are collected only from here on, so the check's own messages are not
            // counted.
            using (var dialogs = new Dialogs())
            {
                Ui.Click(form, "fix_btn");
                Assert.Equal("卡控件更新\r\n是否现在下载卡控件更新包?", dialogs.WaitFor("更新包"));
                // After the downloaded installer has run, the fix finds nothing left to repair.
                Assert.Equal("不需要修复!", dialogs.WaitFor("修复"));
            }
            Assert.Contains("安装包已运行: " + Path.Combine(desktop, "iKeySetup.exe"), File.ReadAllText(log));
        }

        [Fact]
        public void WithoutTheKeyControlTheFixOpensItsDownloadPage()
        {
            Machine.KeyStub("uninstall");
            using (var dialogs = new Dialogs())
            {
                // Without an update address, the download address of the settings.
                Ui.Setting("IKeyCheckUpdateUrl", "");
                var form = Ui.Open();
                Ui.Check(form, "check_btn", "13");
                Ui.Click(form, "fix_btn");
                // The fallback address comes from the settings, not from any update page.
                Assert.Equal("未检测到安全组件,请下载并安装安全组件,地址:[http://127.0.0.1:18231/iKeySetup.exe],下载界面已为您打开.", dialogs.WaitFor("未检测到安全组件"));

                server.Json("ikey.json", "{\"UpdateUrl\":\"" + server.Url + "iKeySetup.exe\",\"Ver\":\"2.0\"}");
                Ui.Setting("IKeyCheckUpdateUrl", server.Url + "ikey.json");
                Ui.Check(form, "check_btn", "13");
                Ui.Click(form, "fix_btn");
                // The second fix uses UpdateUrl from the served ikey.json instead.
                Ui.Until(() => dialogs.Texts.Length == 2);
                Assert.Contains("地址:[" + server.Url + "iKeySetup.exe]", dialogs.Texts[1]);
            }
            // Each fix opens its page with explorer.exe, and the log records both commands in
            // order.
            Assert.Equal(new[] { "explorer.exe http://127.0.0.1:18231/iKeySetup.exe", "explorer.exe " + server.Url + "iKeySetup.exe" },
                Machine.Log().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }

        [Fact]
        public void AKeyUpdatePageThatIsNotJsonCountsAsNoUpdate()
        {
            // Served before the form opens, so the startup check already sees the non-JSON text.
            server.Json("ikey.json", "<html>代理错误</html>");
            Machine.InstallKey("42");
            var form = Ui.Open();
            Ui.Check(form, "check_btn", "13");
            Assert.Equal("卡控件安装正常!安装包版本:1.0.0.0版", Ui.Map(form)["11"].Result);

            // Without the key control, the fix falls back to the download address of the settings.
            Machine.KeyStub("uninstall");
            Ui.Check(form, "check_btn", "13");
            using (var dialogs = new Dialogs())
            {
                Ui.Click(form, "fix_btn");
                Assert.Contains("地址:[http://127.0.0.1:18231/iKeySetup.exe]", dialogs.WaitFor("未检测到安全组件"));
            }
        }

        [Fact]
        public void BrowserAndDnsFixesOpenTheDownloadPageAndAddAHostsLine()
        {
            // NetUtil writes to SystemDirectory + \drivers\etc\hosts: Mono's SystemDirectory is "".
            string hosts = "/drivers/etc/hosts";
            // The directory is created and any old hosts file removed, so that the exact contents
            // can be compared after the fix.
            Directory.CreateDirectory(Path.GetDirectoryName(hosts));
            File.Delete(hosts);
            Machine.InstallKey("42");
            // No browser is registered, so item "02" gets flag 1.
            Machine.Chrome(null);
            // The reserved .invalid name does not resolve, so item "24" fails with a DNS error.
            Ui.Setting("WssHostName", "ikey.invalid");
            var form = Ui.Open();
            Ui.Check(form, "check_btn", "13");
            Assert.Equal("DNS解析错误.", Ui.Map(form)["24"].ErrMsg);
            Assert.Equal(1, Ui.Map(form)["02"].ErrorFlag);
            using (var dialogs = new Dialogs())
            {
                Ui.Click(form, "fix_btn");
                string advice = dialogs.WaitFor("浏览器");
                Assert.StartsWith("未检测到支持的浏览器版本,建议安装Chrome 50+浏览器! 推荐下载地址:[http://127.0.0.1:18231/chrome.html]", advice);
            }
            Assert.Contains("explorer.exe http://127.0.0.1:18231/chrome.html", Machine.Log());
            // The fix appends a CRLF and a line that maps the host name to 127.0.0.1.
            Assert.Equal("\r\n127.0.0.1        ikey.invalid", File.ReadAllText(hosts));
            Assert.Equal("已修复!", Ui.Map(form)["24"].Result);
            Directory.Delete("/drivers", true);
        }

        [Fact]
        public void ProVersionRepairRemovesTheClickOnceClient()
        {
            // An uninstall entry named as the client, whose UninstallString the repair must run.
            const string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\ikeytest";
            using (var k = Registry.CurrentUser.CreateSubKey(key))
            {
                k.SetValue("DisplayName", "电子口岸预录入客户端");
                k.SetValue("UninstallString", "rundll32.exe dfshim.dll,ShArpMaintain 电子口岸预录入客户端.application");
            }
            // The ClickOnce cache folder, holding one application folder, which the repair must
            // empty.
            string apps = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Apps", "2.0");
            Directory.CreateDirectory(Path.Combine(apps, "X1Y2", "client"));
            File.WriteAllText(Path.Combine(apps, "X1Y2", "client", "app.dll"), "");
            string shortcut = Path.Combine(desktop, "电子口岸预录入客户端.appref-ms");
            File.WriteAllText(shortcut, "");

            var form = Ui.Open();
            // Dialogs answers Yes, which confirms the uninstall warning.
            using (var dialogs = new Dialogs(DialogResult.Yes))
            {
                Ui.Click(form, "fix_qp_btn");
                Assert.StartsWith("该操作将会完全卸载", dialogs.WaitFor("卸载"));
                Assert.Equal("专业版环境修复完成!", dialogs.WaitFor("修复完成"));
            }
            Assert.Null(Registry.CurrentUser.OpenSubKey(key));
            Assert.Empty(Directory.GetFileSystemEntries(apps));
            Assert.False(File.Exists(shortcut));
            // The repair first runs the entry's uninstall command and then the cache cleanup
            // command.
            Assert.Equal(new[] { "rundll32.exe dfshim.dll,ShArpMaintain 电子口岸预录入客户端.application", "rundll32.exe dfshim.dll CleanOnlineAppCache" },
                Machine.Log().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
