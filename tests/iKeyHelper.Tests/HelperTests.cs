/*
 * xUnit tests for the helper's main window, its category list, tray behaviour, cache cleaning and
 * the settings, OS and browser rules it checks against. xUnit builds a new instance for every
 * test, so Machine.Standard() runs before each one and Ui.CloseForms() after it. Tests that change
 * a setting set it back to null in a finally block, so later tests see the default. The window's
 * results are read through Ui.Map and Rows. A single byte in scene.dat is 1 after a no-card check
 * and 0 after a full check, and a window opened later in the same process shows only the
 * categories from the no-card check.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using norlatec.iKeyHelper;
using Xunit;

namespace iKeyHelper.Tests
{
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// The tests compare the single byte in this file after a check.
        /// </summary>
        private readonly string sceneFile = AppDomain.CurrentDomain.BaseDirectory + "scene.dat";

        public HelperTests()
        {
            Machine.Standard();
        }

        public void Dispose()
        {
            Ui.CloseForms();
        }

        /// <summary>
        /// Returns the list's row IDs in display order. Categories have one-digit IDs and their
        /// items start with that digit, for example 2, then 21 and 24.
        /// </summary>
        private static string[] Rows(HelperMainForm form)
        {
            return Ui.Field<ListBox>(form, "listBox").Items.Cast<ListBoxItemEx>().Select(i => i.ID).ToArray();
        }

        [Fact]
        public void StartShowsThreeCategoriesAndChecksForUpdatesOnce()
        {
            using (var server = new WebServer())
            {
                // The reply carries an empty UpdateUrl and Force false; the test checks only that
                // the window asked for it once.
                server.Json("helper.json", "{\"UpdateUrl\":\"\",\"Ver\":\"1.0.0.0\",\"Force\":false}");
                Ui.Setting("IKeyHelperCheckUpdateUrl", server.Url + "helper.json");
                var form = Ui.Open();
                // Categories appear in the order 0, 2, 1, not in numeric order, matching the three
                // titles checked on the next line.
                Assert.Equal(new[] { "0", "2", "1" }, Rows(form));
                Assert.Equal(new[] { "系统环境", "网络与浏览器", "卡控件与用户卡" }, Ui.Field<ListBox>(form, "listBox").Items.Cast<ListBoxItemEx>().Select(i => i.Titel));
                Assert.True(form.Controls["check_btn"].Enabled);
                // There is nothing to fix before a check has run, so fix_btn starts disabled.
                Assert.False(form.Controls["fix_btn"].Enabled);
                Assert.Equal(1, server.Requests);
            }
        }

        [Fact]
        public void AutoRunStartsInTheTrayWithoutUpdateCheck()
        {
            using (var server = new WebServer())
            {
                Ui.Setting("IKeyHelperCheckUpdateUrl", server.Url + "helper.json");
                Ui.NoFormsContext();
                // With true, the form hides from the taskbar, shows the tray icon and requests no
                // update, unlike the window in the first test, which made one request.
                var form = new HelperMainForm(true);
                form.WindowState = FormWindowState.Minimized;
                form.Show();
                // Lets the messages queued by Show run before the form's state is read.
                Application.DoEvents();
                Assert.False(form.ShowInTaskbar);
                Assert.True(Ui.Field<NotifyIcon>(form, "notifyIcon1").Visible);
                Assert.Equal(0, server.Requests);
            }
        }

        [Fact]
        public void NoCardCheckRunsThreeItemsAndTheNextStartKeepsTheScene()
        {
            var form = Ui.Open();
            Ui.Check(form, "check_nocard_btn", "21");
            var map = Ui.Map(form);
            // The three items 01, 03 and 21 appear with their categories 0 and 2; category 1 does
            // not appear at all in a no-card check.
            Assert.Equal(new[] { "0", "01", "03", "2", "21" }.OrderBy(k => k), map.Keys.OrderBy(k => k));
            // The double space is part of the expected text.
            Assert.Equal("Windows 10  (64bit)", map["01"].Result);
            Assert.Equal(0, map["01"].ErrorFlag);
            Assert.StartsWith("当前分辨率", map["03"].Result);
            Assert.Equal("Chrome 120", map["21"].Result);
            // One step per item, so three items leave the bar at 3.
            Assert.Equal(3, Ui.Field<ProgressBar>(form, "progressBar").Value);
            Assert.Equal(new byte[] { 1 }, File.ReadAllBytes(sceneFile));

            var next = Ui.Open();
            // The new window restores only the categories that the no-card check used, and leaves
            // restart_btn disabled.
            Assert.Equal(new[] { "0", "2" }, Rows(next));
            Assert.False(next.Controls["restart_btn"].Enabled);
        }

        [Fact]
        public void ATrayCheckWhileACheckRunsLeavesItAlone()
        {
            var form = Ui.Open();
            Ui.Click(form, "check_btn");
            // Item 02, the TLS check after 24, takes a second.
            Ui.Until(() => Ui.Map(form).ContainsKey("24"), 30);
            // The tray's no-card check is started while the full check is still running.
            Ui.Field<ToolStripMenuItem>(form, "无卡用户环境检测ToolStripMenuItem").PerformClick();
            // The running check's results are still there, so the second request did not clear
            // them.
            Assert.True(Ui.Map(form).ContainsKey("24"));
            // Waits until item 13 has an ErrorFlag other than -1 and check_btn is enabled again.
            Ui.Until(() => Ui.Map(form).ContainsKey("13") && Ui.Map(form)["13"].ErrorFlag != -1 && form.Controls["check_btn"].Enabled, 90);
            // 11 rows: the three categories 0, 1 and 2 plus the eight items 01, 24, 02, 03, 21,
            // 11, 12 and 13.
            Assert.Equal(11, Ui.Map(form).Count);
            // A 0 shows that the full check's scene was kept, not the no-card one from the tray.
            Assert.Equal(new byte[] { 0 }, File.ReadAllBytes(sceneFile));
        }

        [Fact]
        public void TheTlsCheckFailsWithoutItsClientCertificate()
        {
            string cer = AppDomain.CurrentDomain.BaseDirectory + "renlera.cer";
            // The certificate is renamed rather than deleted, and the finally block puts it back
            // so that later TLS checks still find it.
            File.Move(cer, cer + ".away");
            try
            {
                Assert.False(new NetUtil().SocketWithSSLCheck());
            }
            finally
            {
                File.Move(cer + ".away", cer);
            }
        }

        [Fact]
        public void ProblemsGoToTheStripWithTheirAdvice()
        {
            // Windows 6.0 with SupportedOS limited to Windows 10 and Windows 7 yields "Windows
            // Vista" with ErrorFlag 2. Machine.Chrome(null) leaves no supported browser for item
            // 21.
            Machine.Windows(6, 0, "Ultimate");
            Machine.Chrome(null);
            Ui.Setting("SupportedOS", "Windows 10/Windows 7");
            try
            {
                var form = Ui.Open();
                Ui.Check(form, "check_nocard_btn", "21");
                var map = Ui.Map(form);
                Assert.Equal(2, map["01"].ErrorFlag);
                Assert.StartsWith("Windows Vista", map["01"].Result);
                Assert.Equal("您安装的浏览器均不被支持! 推荐您安装Chrome 50以上版本的浏览器.", map["21"].ErrMsg);
                // The problem strip lists the failed items in check order.
                Assert.Equal(new[] { "01", "21" }, Ui.Field<ErrorBox>(form, "pictureBox1").Items.Select(i => i.ID));
                Assert.True(form.Controls["fix_btn"].Enabled);
            }
            finally
            {
                Ui.Setting("SupportedOS", null);
            }
        }

        [Fact]
        public void CleaningEmptiesTheCacheOfABrowserThatIsClosedOnly()
        {
            // The Chrome profile cache under the local application data folder; one file is put in
            // it so that cleaning can be observed.
            string cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google", "Chrome", "User Data", "Default", "Cache");
            Directory.CreateDirectory(cache);
            File.WriteAllText(Path.Combine(cache, "data_0"), "x");
            var form = Ui.Open();
            using (var dialogs = new Dialogs())
            {
                // A running chrome keeps its cache.
                File.Copy("/bin/sleep", Machine.ChromeExe, true);
                // A copy of sleep running from the chrome path, with argument 30, keeps running
                // for 30 seconds unless it is killed.
                using (var chrome = Process.Start(Machine.ChromeExe, "30"))
                {
                    Ui.Click(form, "clean_btn");
                    Assert.Equal("Chrome浏览器: 浏览器没有关闭,无法清理,请关闭浏览器后重试!", dialogs.WaitFor("Chrome"));
                    // The refused clean left the cache file in place.
                    Assert.True(File.Exists(Path.Combine(cache, "data_0")));
                    // Kill and WaitForExit make sure no chrome process is left when clean_btn is
                    // clicked the second time.
                    chrome.Kill();
                    chrome.WaitForExit();
                }
                Ui.Click(form, "clean_btn");
                Assert.Equal("Chrome浏览器: 清理成功!", dialogs.WaitFor("清理成功"));
                // The files are gone but the folder remains, since GetFiles on it still succeeds.
                Assert.Empty(Directory.GetFiles(cache));
            }
        }

        [Fact]
        public void TrayShowsAndHidesAndClosingOnlyHides()
        {
            var form = Ui.Open();
            var menu = Ui.Field<ToolStripMenuItem>(form, "ShowToolStripMenuItem");
            // The first click hides the window, and the menu text changes to offer showing it
            // again.
            menu.PerformClick();
            Assert.False(form.Visible);
            Assert.Equal("显示", menu.Text);
            // A left click on the tray icon shows the window again: Mono raises Click with plain
            // EventArgs, then MouseClick.
            var icon = Ui.Field<NotifyIcon>(form, "notifyIcon1");
            // Both protected handlers are invoked by reflection, in the order the comment above
            // gives.
            typeof(NotifyIcon).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(icon, new object[] { EventArgs.Empty });
            typeof(NotifyIcon).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(icon, new object[] { new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0) });
            Assert.True(form.Visible);
            Assert.Equal("隐藏", menu.Text);
            // Closing the window only hides it: afterwards it is invisible but not disposed.
            form.Close();
            Application.DoEvents();
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
        }

        [Fact]
        public void ACategoryOpensAndClosesAtItsPlusSign()
        {
            var form = Ui.Open();
            Ui.Check(form, "check_nocard_btn", "21");
            var list = Ui.Field<ListBox>(form, "listBox");
            // Sends a left click at horizontal position x and height 5, which falls on the first
            // row.
            Action<int> click = x => typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0) });
            list.SelectedIndex = 0;
            // A click at x 100 leaves only the category rows 0 and 2.
            click(100);
            Assert.Equal(new[] { "0", "2" }, Rows(form));
            // Clicks at x 690, at the plus sign of the selected row 0, open category 0 and then
            // close it again.
            click(690);
            Assert.Equal(new[] { "0", "01", "03", "2" }, Rows(form));
            typeof(Control).GetMethod("OnMouseMove", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.None, 0, 690, 5, 0) });
            // Hovering over the plus sign shows the hand cursor.
            Assert.Equal(Cursors.Hand, list.Cursor);
            click(690);
            Assert.Equal(new[] { "0", "2" }, Rows(form));
        }

        /// <summary>
        /// The version number and edition map to names: 6.3 gives Windows 8.1, and 5.1 uses the
        /// edition to pick the XP name.
        /// </summary>
        [Theory]
        [InlineData(10, 0, "Professional", "Windows 10")]
        [InlineData(6, 3, "Core", "Windows 8.1")]
        [InlineData(6, 1, "Ultimate", "Windows 7")]
        [InlineData(5, 1, "Home", "Windows XP Home Edition")]
        [InlineData(5, 1, "Professional", "Windows XP Professional")]
        public void WindowsVersionsGetTheNamesTheSettingsUse(int major, int minor, string edition, string name)
        {
            Machine.Windows(major, minor, edition);
            Assert.Equal(name, new WindowsUtil().getCurrWindowsVersion());
        }

        [Fact]
        public void WithoutItsRegistryKeyTheSystemGivesItsOwnVersion()
        {
            // With the CurrentVersion key removed, the name falls back to
            // Environment.OSVersion.VersionString, which is not in the supported list.
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion");
            Assert.Equal(Environment.OSVersion.VersionString, new WindowsUtil().getCurrWindowsVersion());
            Assert.DoesNotContain(new WindowsUtil().getCurrWindowsVersion(), ConfigurationUtil.GetSupportedOS());
        }

        [Theory]
        [InlineData("Chrome", "120.0.1", true)]
        [InlineData("Chrome", "25.9", false)]
        [InlineData("IE", "11.0.9600", true)]
        [InlineData("IE", "9.0", false)]
        [InlineData("Opera", "99.0", false)]
        public void BrowsersAreSupportedByTheSettingsRules(string name, string version, bool supported)
        {
            // The rules are separated by "|". Chrome 120.0.1 meets 26.0.0+ but 25.9 does not, IE
            // 11.0.9600 matches IE 11, IE 9.0 is below IE 10+, and Opera has no rule at all.
            Ui.Setting("SupportedBrowser", "Chrome 26.0.0+|IE 11|IE 10+");
            try
            {
                Assert.Equal(supported, new Browser { Name = name, Version = version }.IsSupport());
            }
            finally
            {
                Ui.Setting("SupportedBrowser", null);
            }
        }

        [Fact]
        public void SettingsFallBackAndParseTheirForms()
        {
            int width, height;
            Ui.Setting("ScreenResolution", "1024");
            Ui.Setting("WssPort", "-5");
            Ui.Setting("RecommendsBrowser", "Windows 7:Chrome 50+");
            try
            {
                // Without a second number, the raw string "1024" is returned, with width 1024 and
                // height 0.
                Assert.Equal("1024", ConfigurationUtil.GetScreenResolution(out width, out height));
                Assert.Equal(new[] { 1024, 0 }, new[] { width, height });
                // A negative port is replaced by 61231.
                Assert.Equal(61231, ConfigurationUtil.GetWssPort());
                // "name:value" becomes a dictionary entry with the OS name as its key.
                Assert.Equal("Chrome 50+", ConfigurationUtil.GetRecommendsBrowser()["Windows 7"]);
                // The download table still holds its default entry for "360 8.0+".
                Assert.Equal("http://127.0.0.1:18231/360.html", ConfigurationUtil.GetBrowserDownloadUrl()["360 8.0+"]);
            }
            finally
            {
                Ui.Setting("ScreenResolution", null);
                Ui.Setting("WssPort", null);
                Ui.Setting("RecommendsBrowser", null);
            }
        }
    }
}
