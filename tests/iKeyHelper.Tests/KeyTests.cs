/*
 * Tests the card-control items 11 to 13, the fix and restart buttons, IKeyUtil's service calls and
 * the -restartServer option. Each test first calls Machine.Standard() and then sets up the key
 * through Machine. Dispose closes the windows and uninstalls the key. Checked opens a window and
 * runs a full check up to item 13. RestartServerOption runs HelperDriver in its own mono process
 * and returns the first dialog line the driver prints.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using norlatec.iKeyHelper;
using Xunit;

namespace iKeyHelper.Tests
{
    /// <summary>
    /// The key control's jobs, on the key stand-in installed by each test and the service-manager
    /// stand-in.
    /// </summary>
    public class KeyTests : IDisposable
    {
        /// <summary>
        /// Expected back at the end of item 13's result.
        /// </summary>
        private const string Card = "1234567890123";

        public KeyTests()
        {
            Machine.Standard();
        }

        public void Dispose()
        {
            Ui.CloseForms();
            // The same call that WithoutTheKeyControlItsItemsFailAndRestartSaysSo uses to remove
            // the key control, run after every test.
            Machine.KeyStub("uninstall");
        }

        private static HelperMainForm Checked()
        {
            var form = Ui.Open();
            Ui.Check(form, "check_btn", "13");
            return form;
        }

        [Fact]
        public void WithCardCheckPassesAllEightItems()
        {
            Machine.InstallKey(Card);
            var map = Ui.Map(Checked());
            // Each failing item is reported with its ID and ErrMsg.
            Assert.All(new[] { "01", "24", "02", "03", "21", "11", "12", "13" }, id => Assert.True(map[id].ErrorFlag == 0, id + ": " + map[id].ErrMsg));
            Assert.Equal("加密通信正常.", map["02"].Result);
            Assert.Equal("卡控件安装正常!安装包版本:1.0.0.0版", map["11"].Result);
            Assert.Equal("安全控件服务正常!", map["12"].Result);
            // Item 13 passes through the handshake, opening the medium and reading the device ID
            // before it shows the card number.
            Assert.Equal("握手成功; 打开介质成功; 获取设备ID成功; 卡号:" + Card, map["13"].Result);
        }

        [Fact]
        public void WithoutACardTheFixAsksForIt()
        {
            Machine.InstallKey(null);
            var form = Checked();
            // With no card, opening the medium fails with error 50200.
            Assert.Equal("打开介质失败! 50200:未检测到海关安全介质", Ui.Map(form)["13"].ErrMsg);
            using (var dialogs = new Dialogs())
            {
                Ui.Click(form, "fix_btn");
                Assert.Equal("请插入海关安全介质.", dialogs.WaitFor("介质"));
            }
        }

        [Fact]
        public void AStoppedServiceIsRestartedByTheFix()
        {
            Machine.InstallKey(Card);
            Machine.StopKeyService();
            var form = Checked();
            Assert.Equal("卡控件服务未启动,请点\"重启卡控件\"按钮解决!", Ui.Map(form)["12"].ErrMsg);
            // Item 13 defers to item 12 when the service is down.
            Assert.Equal("卡控件服务启动,无法连接服务.请先参照上一项来处理.", Ui.Map(form)["13"].ErrMsg);
            using (var dialogs = new Dialogs())
            {
                Ui.Click(form, "fix_btn");
                Assert.Equal("组件的服务问题修复成功,请重启您的计算机!", dialogs.WaitFor("组件的服务"));
            }
            // Waits until the restarted service is listening before checking again.
            Ui.Until(Machine.Listening, 10);
            // The next check runs in the same window, as a user checks again.
            Ui.Check(form, "check_btn", "13");
            Assert.Equal(0, Ui.Map(form)["12"].ErrorFlag);
            Assert.Equal(0, Ui.Map(form)["13"].ErrorFlag);
        }

        [Fact]
        public void WithoutTheKeyControlItsItemsFailAndRestartSaysSo()
        {
            Machine.KeyStub("uninstall");
            var form = Checked();
            var map = Ui.Map(form);
            Assert.Equal("卡控件未安装或安装错误.请执行[重启卡控件]进行修复.", map["11"].ErrMsg);
            Assert.Equal("卡控件服务未安装或安装错误.请先参照上一项处理.", map["12"].ErrMsg);
            Assert.Equal(2, map["13"].ErrorFlag);
            using (var dialogs = new Dialogs())
            {
                Ui.Click(form, "restart_btn");
                // Without an installed key control, restart does not try and asks for the
                // one-click fix instead.
                Assert.Equal("尚未安装卡控件!请执行[一键修复]", dialogs.WaitFor("尚未安装"));
            }
        }

        [Fact]
        public void RestartButtonRestartsTheService()
        {
            Machine.InstallKey(Card);
            // Single requires exactly one server process; a different Id after the restart shows
            // the process was replaced.
            int before = Process.GetProcessesByName("CnRenlera.Pub.WebSocketServer").Single().Id;
            var form = Ui.Open();
            using (var dialogs = new Dialogs())
            {
                Ui.Click(form, "restart_btn");
                Assert.Equal("重启卡控件服务成功", dialogs.WaitFor("重启卡控件"));
            }
            Assert.NotEqual(before, Process.GetProcessesByName("CnRenlera.Pub.WebSocketServer").Single().Id);
            Assert.True(Machine.Listening());
        }

        [Fact]
        public void AReinstallReadsAllThatTheInstallToolPrints()
        {
            Machine.InstallKey(Card);
            Machine.StopKeyService();
            File.Delete(Path.Combine(Machine.KeyDir, "CnRenlera.Pub.WebSocketServer.exe"));
            // More than a pipe holds.
            string tool = Path.Combine(Machine.KeyDir, "InstallUtil.exe");
            // The install tool becomes a script that prints 200000 'x' characters.
            File.WriteAllText(tool, "#!/bin/sh\nhead -c 200000 /dev/zero | tr '\\0' x\n");
            Process.Start("chmod", "+x " + tool).WaitForExit();
            var restart = Task.Run(() => new IKeyUtil().RestartServer(true));
            // Waits up to 60000 ms; finishing within that time shows the reinstall read the tool's
            // whole output.
            Assert.True(restart.Wait(60000), "重装未结束");
            // The service program is still deleted, so the reinstall reports failure.
            Assert.False(restart.Result);
        }

        [Fact]
        public void ServiceStatusTellsItsFourStates()
        {
            Machine.InstallKey(Card);
            var key = new IKeyUtil();
            Assert.Equal(0, key.IsServiceStatusOK());
            Ui.Setting("IKeyProcessName", "NoSuchKeyProcess");
            try
            {
                // A process name that matches nothing gives -2, even though the service is
                // installed.
                Assert.Equal(-2, key.IsServiceStatusOK());
            }
            finally
            {
                // The setting is restored before the next step, so the stopped state gives -1 and
                // the removed key gives -3.
                Ui.Setting("IKeyProcessName", null);
            }
            Machine.StopKeyService();
            Assert.Equal(-1, key.IsServiceStatusOK());
            Machine.KeyStub("uninstall");
            Assert.Equal(-3, key.IsServiceStatusOK());
        }

        /// <summary>
        /// iKeyHelper.exe -restartServer, run as its own process.
        /// </summary>
        private static string RestartServerOption()
        {
            // The driver answers every box with OK and passes -restartServer on to the program's
            // Main.
            var psi = new ProcessStartInfo("mono", Ui.Repo("tests", "HelperDriver", "bin", "Debug", "net48", "HelperDriver.exe") + " OK -restartServer");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            using (var p = Process.Start(psi))
            {
                // The service it starts keeps the output open, so the reading stops at the message.
                string line;
                // Lines are skipped until the first "[对话框]" line; if the output ends first, line
                // is null.
                while ((line = p.StandardOutput.ReadLine()) != null && !line.StartsWith("[对话框]"))
                {
                }
                // The driver must exit within 30000 ms, even though the output stays open.
                Assert.True(p.WaitForExit(30000));
                return line;
            }
        }

        [Fact]
        public void RestartServerOptionRestartsOrSaysItFailed()
        {
            Machine.InstallKey(Card);
            Machine.StopKeyService();
            Assert.Equal("[对话框] 重启服务成功!", RestartServerOption());
            Ui.Until(Machine.Listening, 10);

            // A service whose program is gone is reinstalled, and still does not start.
            Machine.StopKeyService();
            File.Delete(Path.Combine(Machine.KeyDir, "CnRenlera.Pub.WebSocketServer.exe"));
            // The deleted program is reinstalled, but restart still fails and nothing is
            // listening.
            Assert.Equal("[对话框] 重启服务失败!", RestartServerOption());
            Assert.False(Machine.Listening());
        }
    }
}
