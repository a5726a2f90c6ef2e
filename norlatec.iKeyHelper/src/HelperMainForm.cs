/*
 * Runs a tray-resident diagnostic window that checks the local environment and offers repairs
 * based on the results. The constructor restores the last scene from a one-byte file: scene 0 runs
 * the full check set and scene 1 a reduced set. It then builds the category rows and either hides
 * to the tray or checks for a helper update. StartCheck runs on a thread-pool thread, fills the
 * shared map keyed by item ID and adds each result as a child row under its category. FixProblems,
 * RestartServer and IKeyUpdate later read that same map. UI helpers that background code calls
 * re-enter themselves on the UI thread through Invoke, because checks, ClickOnce repair and cache
 * cleaning are started with BeginInvoke.
 */
using Renlera.PreInput.Utils.helper;
using Microsoft.Win32;
using Newtonsoft.Json;
using norlatec.iKeyHelper.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
namespace norlatec.iKeyHelper
{
	public class HelperMainForm : Form
	{
		/// <summary>
		/// The delegate types below serve two roles: a UI helper re-invokes itself on the UI thread
		/// through one, or an event handler starts a long task with BeginInvoke through one.
		/// </summary>
		private delegate void InsertItemToListBoxCallback(ListBoxItemEx item, int index);

		private delegate void OpenTreeCallback(ListBoxItemEx item, bool bOpen);

		private delegate void RefreshListBoxCallback();

		private delegate void CheckDelegate();

		private delegate void ShowMessageBoxCallback(string msg, string caption);

		private delegate void SetButtonStateCallback(bool b);

		public delegate void CheckWebSocketDelegate(ListBoxItemEx boxItem, string wssHostName, int wssPort);

		private delegate void SetProgressBarCallback(int value);

		private delegate void ShowErrBoxCallback(ListBoxItemEx item, bool bShow);

		private delegate void FixQPCallback();

		private delegate Dictionary<string, string> CleanCacheCallBack(bool bAutoInit);

		private LoggerHelper logger = new LoggerHelper(typeof(HelperMainForm), "IKeyHelper");

		private BrowserUtil browserUtil = new BrowserUtil();

		private WindowsUtil winUtil = new WindowsUtil();

		/// <summary>
		/// Set once by the constructor. When true, the window starts hidden and out of the taskbar,
		/// and the startup helper-update check is skipped.
		/// </summary>
		private readonly bool bAutoRun;

		private Label label1;

		private ListBoxEx listBox;

		private MyProgressBar progressBar;

		private PictureBox pictureBox3;

		private Button clean_btn;

		private NotifyIcon notifyIcon1;

		private ContextMenuStrip contextMenuStrip1;

		private ToolStripMenuItem ShowToolStripMenuItem;

		private ToolStripMenuItem ExitToolStripMenuItem;

		private ToolStripMenuItem CheckToolStripMenuItem;

		private System.Windows.Forms.Timer timer1;

		private PictureBox pictureBox2;

		private Button check_btn;

		private Button fix_btn;

		private Button restart_btn;

		private Label label3;

		private Button check_update_btn;

		private Button check_nocard_btn;

		private Button fix_qp_btn;

		private ErrorBox pictureBox1;

		private Label label4;

		private Label label5;

		private PictureBox pictureBox4;

		private ToolTip btnToolTip;

		private ToolStripMenuItem 无卡用户环境检测ToolStripMenuItem;

		private ToolStripMenuItem 重启卡控件ToolStripMenuItem;

		private ToolStripMenuItem 检查更新ToolStripMenuItem;

		private ToolStripMenuItem 清理浏览器缓存ToolStripMenuItem;

		/// <summary>
		/// 0 selects the full check set (progress maximum 8: items 01, 24, 02, 03, 21, 11, 12, 13)
		/// and 1 the reduced set (maximum 3: items 01, 03, 21). It is volatile because StartCheck
		/// reads it on a worker thread.
		/// </summary>
		private volatile int scene = 0;

		/// <summary>
		/// One-byte file beside the executable that keeps scene between runs; SaveScene writes it
		/// and LoadScene reads it.
		/// </summary>
		public string scene_file = AppDomain.CurrentDomain.BaseDirectory + "scene.dat";
		/// <summary>
		/// Maps item IDs to list rows, both category rows ("0", "1", "2") and check rows ("01",
		/// "24" and so on). OpenTree resolves a category's SubItems through it, and the fix actions
		/// look results up by ID. AddCheckItems clears it, so each ID is added once per check run.
		/// </summary>
		private Dictionary<string, ListBoxItemEx> map = new Dictionary<string, ListBoxItemEx>();

		private IContainer components = null;

		public HelperMainForm(bool bAutoRun)
		{
			this.bAutoRun = bAutoRun;
			this.InitializeComponent();
			// LoadScene must run before the progress maximum and AddCheckItems are set, because
			// both depend on scene.
			this.scene = this.LoadScene();
			this.progressBar.Maximum = ((this.scene == 0) ? 8 : 3);
			this.AddCheckItems();
			if (bAutoRun)
			{
				this.HideWindow();
			}
			else
			{
				this.CheckUpdate();
			}
			// In scene 1 this still leaves the restart button disabled, because SetRestartBtnState
			// ignores true in that scene.
			this.SetRestartBtnState(true);
		}

		private void HelperMainForm_Load(object sender, EventArgs e)
		{
			if (this.bAutoRun)
			{
				base.ShowInTaskbar = false;
			}
		}

		/// <summary>
		/// Shows a message box owned by the form. From a worker thread it re-enters itself through
		/// Invoke, which blocks that worker until the user closes the box.
		/// </summary>
		private void ShowMessageBox(string msg, string caption)
		{
			if (base.InvokeRequired)
			{
				ShowMessageBoxCallback method = this.ShowMessageBox;
				this.Invoke(method, new object[]
				{
					msg,
					caption
				});
			}
			else
			{
				MessageBox.Show(this, msg, caption);
			}
		}

		/// <summary>
		/// Takes the running count of finished checks, not an increment. It also updates the
		/// counter label and selects the last row, so the list scrolls to the bottom after each
		/// check.
		/// </summary>
		private void SetProgressBar(int value)
		{
			if (this.progressBar.InvokeRequired)
			{
				SetProgressBarCallback method = this.SetProgressBar;
				this.Invoke(method, new object[]
				{
					value
				});
			}
			else
			{
				// A count of 0 leaves label4's visibility unchanged; it only becomes visible from
				// the first finished check onwards.
				if (value >= 1)
				{
					this.label4.Visible = true;
				}
				this.label4.Text = string.Format("共检查了{0}项", value);
				this.progressBar.Value = value;
				this.listBox.SelectedIndex = this.listBox.Items.Count - 1;
			}
		}

		/// <summary>
		/// Enabled uses the _0 image and blue text, disabled the _1 image and grey text; the other
		/// button setters follow the same pattern with their own images.
		/// </summary>
		private void SetCheckBtnState(bool b)
		{
			if (this.check_btn.InvokeRequired)
			{
				SetButtonStateCallback method = this.SetCheckBtnState;
				this.Invoke(method, new object[]
				{
					b
				});
			}
			else if (b)
			{
				this.check_btn.Enabled = true;
				this.check_btn.Image = Resources.btn02_0;
				this.check_btn.ForeColor = Color.FromArgb(81, 154, 225);
			}
			else
			{
				this.check_btn.Enabled = false;
				this.check_btn.Image = Resources.btn02_1;
				this.check_btn.ForeColor = Color.FromArgb(127, 127, 127);
			}
		}

		private void SetCheckBtnNocardState(bool b)
		{
			if (this.check_nocard_btn.InvokeRequired)
			{
				SetButtonStateCallback method = this.SetCheckBtnNocardState;
				this.Invoke(method, new object[]
				{
					b
				});
			}
			else if (b)
			{
				this.check_nocard_btn.Enabled = true;
				this.check_nocard_btn.Image = Resources.btn03_0;
				this.check_nocard_btn.ForeColor = Color.FromArgb(81, 154, 225);
			}
			else
			{
				this.check_nocard_btn.Enabled = false;
				this.check_nocard_btn.Image = Resources.btn03_1;
				this.check_nocard_btn.ForeColor = Color.FromArgb(127, 127, 127);
			}
		}

		/// <summary>
		/// Both check buttons toggle together, so Check and Check_Nocard return early while either
		/// kind of check is running.
		/// </summary>
		private void SetAllCheckBtnState(bool b)
		{
			this.SetCheckBtnState(b);
			this.SetCheckBtnNocardState(b);
		}

		private void SetFixBtnState(bool b)
		{
			if (this.fix_btn.InvokeRequired)
			{
				SetButtonStateCallback method = this.SetFixBtnState;
				this.Invoke(method, new object[]
				{
					b
				});
			}
			else if (b)
			{
				this.fix_btn.Enabled = true;
				this.fix_btn.Image = Resources.btn05_0;
				this.fix_btn.ForeColor = Color.FromArgb(81, 154, 225);
			}
			else
			{
				this.fix_btn.Enabled = false;
				this.fix_btn.Image = Resources.btn05_1;
				this.fix_btn.ForeColor = Color.FromArgb(127, 127, 127);
			}
		}

		/// <summary>
		/// In scene 1 the restart button stays disabled whatever b is.
		/// </summary>
		private void SetRestartBtnState(bool b)
		{
			if (this.restart_btn.InvokeRequired)
			{
				SetButtonStateCallback method = this.SetRestartBtnState;
				this.Invoke(method, new object[]
				{
					b
				});
			}
			else if (b && this.scene != 1)
			{
				this.restart_btn.Enabled = true;
				this.restart_btn.Image = Resources.btn06_0;
				this.restart_btn.ForeColor = Color.FromArgb(81, 154, 225);
			}
			else
			{
				this.restart_btn.Enabled = false;
				this.restart_btn.Image = Resources.btn06_1;
				this.restart_btn.ForeColor = Color.FromArgb(127, 127, 127);
			}
		}

		public void RefreshListBox()
		{
			if (this.listBox.InvokeRequired)
			{
				RefreshListBoxCallback method = this.RefreshListBox;
				this.Invoke(method);
			}
			else
			{
				this.listBox.Refresh();
			}
		}

		/// <summary>
		/// A negative index counts from the end: -1 becomes Count (append), so with 5 rows -1 gives
		/// 5 and -2 gives 4. Indexes past Count are clamped to Count, so StartCheck's fixed
		/// positions still append when fewer rows exist.
		/// </summary>
		public void InsertItemToListBox(ListBoxItemEx item, int index)
		{
			if (this.listBox.InvokeRequired)
			{
				InsertItemToListBoxCallback method = this.InsertItemToListBox;
				this.Invoke(method, new object[]
				{
					item,
					index
				});
			}
			else
			{
				if (index < 0)
				{
					index = this.listBox.Items.Count + index + 1;
				}
				if (index > this.listBox.Items.Count)
				{
					index = this.listBox.Items.Count;
				}
				this.listBox.Items.Insert(index, item);
			}
		}

		/// <summary>
		/// Expands or collapses a category row by inserting or removing the rows whose IDs are in
		/// its SubItems, resolved through map. Options records the state (1 open, 0 closed), and
		/// listBox_Click reads it to toggle.
		/// </summary>
		public void OpenTree(ListBoxItemEx item, bool bOpen)
		{
			if (this.listBox.InvokeRequired)
			{
				OpenTreeCallback method = this.OpenTree;
				this.Invoke(method, new object[]
				{
					item,
					bOpen
				});
			}
			else
			{
				item.Options = (bOpen ? 1 : 0);
				int index;
				if (bOpen)
				{
					index = this.listBox.Items.IndexOf(item);
					// If the category row is not in the list, nothing is inserted.
					if (index >= 0)
					{
						for (int i = 0; i < item.SubItems.Count; i++)
						{
							string key = item.SubItems[i];
							if (this.map.ContainsKey(key) && !this.listBox.Items.Contains(this.map[key]))
							{
								// Children go at index+i+1 so they follow the category in SubItems
								// order; rows already in the list are not inserted twice.
								this.listBox.Items.Insert(index + i + 1, this.map[key]);
							}
						}
					}
				}
				else
				{
					for (int i = 0; i < item.SubItems.Count; i++)
					{
						string key = item.SubItems[i];
						if (this.map.ContainsKey(key) && this.listBox.Items.Contains(this.map[key]))
						{
							this.listBox.Items.Remove(this.map[key]);
						}
					}
				}
			}
		}

		public void ShowErrBox(ListBoxItemEx item, bool bShow)
		{
			if (base.InvokeRequired)
			{
				ShowErrBoxCallback method = this.ShowErrBox;
				this.Invoke(method, new object[]
				{
					item,
					bShow
				});
			}
			else
			{
				// Only flags other than 0 and -1 reach the error panel, and flag 1 counts only for
				// item "11" (an optional component update). Other flag-1 warnings, such as the
				// resolution or SSL rows, stay out of it.
				if (item != null && item.ErrorFlag != 0 && item.ErrorFlag != -1 && (item.ErrorFlag != 1 || "11".Equals(item.ID)))
				{
					this.pictureBox1.AddItem(item);
					this.pictureBox1.Refresh();
				}
				// The fix button follows the panel count, so a fix is offered only when at least
				// one entry is in the panel.
				if (this.pictureBox1.Items.Count > 0)
				{
					this.SetFixBtnState(true);
					this.label5.Text = string.Format(",以下有{0}项有问题 ,需要修复:", this.pictureBox1.Items.Count);
					this.label5.Visible = true;
				}
				else
				{
					this.label5.Text = ",无需要的修复项目.";
					this.SetFixBtnState(false);
					this.label5.Visible = bShow;
				}
				// Two fixed layouts exist. With the panel shown at y 231, the labels move up to
				// 205 and the progress bar and caption down to 300 and 320. Otherwise the designer
				// positions 220, 250 and 295 are restored.
				if (bShow && this.pictureBox1.Items.Count > 0)
				{
					this.pictureBox1.Visible = true;
					this.progressBar.Visible = false;
					this.label3.Top = 320;
					this.progressBar.Top = 300;
					this.label4.Top = 205;
					this.label5.Top = 205;
					this.progressBar.Visible = true;
				}
				else
				{
					this.pictureBox1.Visible = false;
					this.progressBar.Visible = false;
					this.label4.Top = 220;
					this.label5.Top = 220;
					this.progressBar.Top = 250;
					this.label3.Top = 295;
					this.progressBar.Visible = true;
				}
			}
		}

		/// <summary>
		/// Runs on a thread-pool thread started by Check or Check_Nocard. Each check builds its
		/// row, links it to its category's SubItems and to map, and sets ErrorFlag, Result and
		/// ErrMsg, turning exceptions into flag 2. It then inserts the row, advances the progress
		/// count and passes the row to ShowErrBox. Flags used here: 0 pass, 1 warning or pending, 2
		/// failure.
		/// </summary>
		[STAThread]
		private void StartCheck()
		{
			this.logger.WriteInfoLog("StartCheck");
			this.SetAllCheckBtnState(false);
			int checkedCount = 0;
			ListBoxItemEx systemCategory = this.map["0"];
			this.OpenTree(systemCategory, true);
			string currWindowsVersion = this.winUtil.getCurrWindowsVersion();
			ListBoxItemEx osItem = new ListBoxItemEx("01", "", "检测操作系统", "操作系统", "检测操作系统是否满足组件基本需求.", "L01");
			osItem.Parent = systemCategory;
			systemCategory.SubItems.Add("01");
			this.map.Add("01", osItem);
			try
			{
				string currWindowsServicePack = this.winUtil.getCurrWindowsServicePack();
				osItem.Result = currWindowsVersion + " " + currWindowsServicePack + " (" + this.winUtil.Detect3264() + "bit)";
				string supportedOS = ConfigurationUtil.GetSupportedOS();
				// This is a substring match: the current version name only has to appear somewhere
				// in the configured supported-OS string.
				if (supportedOS.IndexOf(currWindowsVersion) >= 0)
				{
					osItem.ErrorFlag = 0;
				}
				else
				{
					osItem.ErrorFlag = 2;
					osItem.ErrMsg = "您的操作系统不被支持! \n目前安全组件支持Windows 10/Windows 7/Windows XP专业版系统.";
				}
			}
			catch (Exception ex)
			{
				this.logger.WriteErrLog("StartCheck:01->", ex);
				osItem.ErrorFlag = 2;
				osItem.ErrMsg = ex.Message;
			}
			// Index 1 puts the row directly under the system category at index 0.
			this.InsertItemToListBox(osItem, 1);
			this.SetProgressBar(++checkedCount);
			this.ShowErrBox(osItem, true);
			ListBoxItemEx networkCategory = this.map["2"];
			this.OpenTree(networkCategory, true);
			if (this.scene != 1)
			{
				NetUtil netUtil = new NetUtil();
				ListBoxItemEx dnsItem = new ListBoxItemEx("24", "", "检测DNS域名解析", "域名解析", "检测证书对应的域名是否可以正常解析.", "L24");
				dnsItem.Parent = networkCategory;
				networkCategory.SubItems.Add("24");
				this.map.Add("24", dnsItem);
				try
				{
					string hostAddress = netUtil.WssHostNameDNS();
					// Only a loopback answer for the configured host counts as a pass; any other
					// address marks DNS as failing.
					if ("127.0.0.1".Equals(hostAddress))
					{
						dnsItem.ErrorFlag = 0;
						dnsItem.Result = "DNS解析正常.";
					}
					else
					{
						dnsItem.ErrorFlag = 2;
						dnsItem.Result = "失败!";
						dnsItem.ErrMsg = "DNS解析错误.";
					}
				}
				catch (Exception ex)
				{
					this.logger.WriteErrLog("StartCheck:24->", ex);
					dnsItem.ErrorFlag = 2;
					dnsItem.Result = "失败!";
					dnsItem.ErrMsg = ex.Message;
				}
				// At this point the rows are system, OS and network, so index 3 places the DNS row
				// right after the network category.
				this.InsertItemToListBox(dnsItem, 3);
				this.SetProgressBar(++checkedCount);
				this.ShowErrBox(dnsItem, true);
				ListBoxItemEx sslItem = new ListBoxItemEx("02", "", "检测系统环境", "系统环境", "检测系统是否满足启动组件服务的要求.", "L02");
				sslItem.Parent = systemCategory;
				systemCategory.SubItems.Add("02");
				this.map.Add("02", sslItem);
				try
				{
					// The SSL check needs DNS to pass; after a DNS failure it is flagged 1 without
					// being attempted.
					if (dnsItem.ErrorFlag == 0)
					{
						if (netUtil.SocketWithSSLCheck())
						{
							sslItem.ErrorFlag = 0;
							sslItem.Result = "加密通信正常.";
						}
						else
						{
							if (sslItem.ErrorFlag == 0)
							{
								sslItem.ErrorFlag = 1;
							}
							sslItem.ErrorFlag = 2;
							sslItem.Result = "失败!";
							sslItem.ErrMsg += "Windows SSPI调用失败,或者通信异常!";
						}
					}
					else
					{
						sslItem.ErrorFlag = 1;
						sslItem.Result = "失败!";
						sslItem.ErrMsg = "DNS解析错误,导致改项无法验证,请先执行修复.";
					}
				}
				catch (Exception ex)
				{
					this.logger.WriteErrLog("StartCheck:02->", ex);
					sslItem.ErrorFlag = 2;
					sslItem.Result = "失败!";
					sslItem.ErrMsg += ex.Message;
				}
				// Index 2 puts the row after OS inside the system group, giving: system, OS, SSL,
				// network, DNS.
				this.InsertItemToListBox(sslItem, 2);
				this.SetProgressBar(++checkedCount);
				this.ShowErrBox(sslItem, true);
			}
			ListBoxItemEx screenItem = new ListBoxItemEx("03", "", "检测主屏分辨率", "分辨率", "检测屏幕分辨率是否满足单一窗口需要.", "L03");
			screenItem.Parent = systemCategory;
			systemCategory.SubItems.Add("03");
			this.map.Add("03", screenItem);
			int minWidth = 0;
			int minHeight = 0;
			try
			{
				// A configured value of 0 disables that dimension of the comparison.
				ConfigurationUtil.GetScreenResolution(out minWidth, out minHeight);
				this.logger.WriteInfoLog("分辨率检测:配置检测值:" + minWidth + "x" + minHeight);
				Size workingArea = this.winUtil.WorkingArea;
				Size desktopArea = this.winUtil.DesktopArea;
				this.logger.WriteInfoLog("分辨率检测:工作区:" + workingArea.ToString());
				this.logger.WriteInfoLog("分辨率检测:实际值:" + desktopArea.ToString());
				// Compares against the working area (desktop minus taskbar and similar bars), but
				// reports the full desktop size to the user.
				if ((minWidth > 0 && minWidth > workingArea.Width) || (minHeight > 0 && minHeight > workingArea.Height))
				{
					screenItem.ErrorFlag = 1;
					screenItem.Result = "警告:当前分辨率" + desktopArea.Width + "x" + desktopArea.Height + "不满足单一窗口的要求.";
					// Scales the minimum by the desktop-to-working-area ratio, so the suggestion
					// is in full-screen terms. For example, minimum 1366x768 with a 1280x1024
					// desktop and a 1280x984 working area fails on width and suggests 1366x799
					// (768*1024/984 rounded).
					screenItem.ErrMsg = "当前系统设置的分辨率过小,\n建议设置大于"
						+ Convert.ToInt32(minWidth * (1.0 * desktopArea.Width / workingArea.Width)) + "x"
						+ Convert.ToInt32(minHeight * (1.0 * desktopArea.Height / workingArea.Height)) + "的值,或者缩小网页显示比例查看!";
				}
				else
				{
					screenItem.ErrorFlag = 0;
					screenItem.Result = "当前分辨率" + desktopArea.Width + "x" + desktopArea.Height + ",能正常显示单一窗口页面.";
				}
			}
			catch (Exception ex)
			{
				this.logger.WriteErrLog("StartCheck:03->", ex);
				screenItem.ErrorFlag = 2;
				screenItem.Result = "失败!";
				screenItem.ErrMsg = ex.Message;
			}
			// Index 3 in scene 0 (after SSL) or 2 in scene 1 (after OS) keeps the resolution row
			// last in the system group, just before the network category.
			this.InsertItemToListBox(screenItem, (this.scene != 1) ? 3 : 2);
			this.SetProgressBar(++checkedCount);
			this.ShowErrBox(screenItem, true);
			ListBoxItemEx browserItem = new ListBoxItemEx("21", "", "检测浏览器环境", "浏览器", "检测是否安装了要求的浏览器种类或版本.", "L21");
			browserItem.Parent = networkCategory;
			networkCategory.SubItems.Add("21");
			this.map.Add("21", browserItem);
			try
			{
				// Sorts each browser into the supported or unsupported slash-joined list by
				// IsSupport and labels it with its major version only. A malformed version string
				// makes new Version throw, and the catch turns that into flag 2.
				Dictionary<string, Browser> allBrowserVers = this.browserUtil.GetAllBrowserVers(true);
				string supportedBrowsers = "";
				string unsupportedBrowsers = "";
				foreach (KeyValuePair<string, Browser> current in allBrowserVers)
				{
					if (current.Value.IsSupport())
					{
						if (supportedBrowsers.Length > 0)
						{
							supportedBrowsers += "/";
						}
						supportedBrowsers += current.Value.Name + " " + new Version(current.Value.Version).Major;
					}
					else
					{
						if (unsupportedBrowsers.Length > 0)
						{
							unsupportedBrowsers += "/";
						}
						unsupportedBrowsers += current.Value.Name + " " + new Version(current.Value.Version).Major;
					}
				}
				// One supported browser is enough for a pass.
				if (supportedBrowsers.Length > 0)
				{
					browserItem.ErrorFlag = 0;
					browserItem.Result = supportedBrowsers;
				}
				else
				{
					string recommendsBrowser = this.browserUtil.GetRecommendsBrowser(this.winUtil);
					if (recommendsBrowser == null)
					{
						// Falls back to the configured browser list when no recommendation comes
						// back; "+" in that text becomes "以上版本" in the message.
						recommendsBrowser = string.Join("/", ConfigurationUtil.GetSupportedBrowser());
					}
					browserItem.ErrorFlag = 2;
					browserItem.Result = "失败!";
					browserItem.ErrMsg = "您安装的浏览器均不被支持! 推荐您安装" + recommendsBrowser.Replace("+", "以上版本") + "的浏览器.";
				}
			}
			catch (Exception ex)
			{
				this.logger.WriteErrLog("StartCheck:21->", ex);
				browserItem.ErrorFlag = 2;
				browserItem.Result = "失败!";
				browserItem.ErrMsg += ex.Message;
			}
			// Index 6 is clamped to the row count, so the row is appended: 6 rows exist here in
			// scene 0 and 4 in scene 1.
			this.InsertItemToListBox(browserItem, 6);
			this.SetProgressBar(++checkedCount);
			this.ShowErrBox(browserItem, true);
			if (this.scene != 1)
			{
				ListBoxItemEx keyCategory = this.map["1"];
				this.OpenTree(keyCategory, true);
				ListBoxItemEx iKeyItem = new ListBoxItemEx("11", "", "检测卡控件安装", "卡控件", "检测是否已经安装了要求版本的卡控件.", "L11");
				iKeyItem.Parent = keyCategory;
				keyCategory.SubItems.Add("11");
				this.map.Add("11", iKeyItem);
				IKeyUtil iKeyUtil = new IKeyUtil();
				try
				{
					if (iKeyUtil.IsIKeyInstalled())
					{
						string installerVersion = iKeyUtil.GetInstallerVersion();
						if (installerVersion == null || string.IsNullOrEmpty(installerVersion))
						{
							installerVersion = "1.0.0.0";
						}
						// Besides returning the newer version, CheckIKeyUpdate stores UpdateUrl
						// and Info in this row's ExtParams and sets Options to 1 (optional) or 2
						// (forced).
						string newVersion = this.CheckIKeyUpdate(installerVersion);
						if (newVersion != null && !string.IsNullOrEmpty(newVersion))
						{
							// ErrorFlag copies Options: 1 is a warning that still reaches the
							// error panel for this item, and 2 is a failure that demands the
							// update.
							iKeyItem.ErrorFlag = iKeyItem.Options;
							iKeyItem.Result = "卡控件有更新,新版本:" + newVersion + "! " + ((iKeyItem.ErrorFlag == 2) ? "请务必" : "您可以") + "使用[" + this.fix_btn.Text.Trim() + "]安装!";
						}
						else
						{
							iKeyItem.ErrorFlag = 0;
							iKeyItem.Result = "卡控件安装正常!安装包版本:" + installerVersion + "版";
						}
					}
					else
					{
						iKeyItem.ErrorFlag = 2;
						iKeyItem.Result = "失败!";
						iKeyItem.ErrMsg = "卡控件未安装或安装错误.请执行[" + this.restart_btn.Text.Trim() + "]进行修复.";
					}
				}
				catch (Exception ex)
				{
					this.logger.WriteErrLog("StartCheck:11->", ex);
					iKeyItem.ErrorFlag = 2;
					iKeyItem.Result = "失败!";
					iKeyItem.ErrMsg += ex.Message;
				}
				// -1 appends, and the key category is the last group, so the row lands under it.
				this.InsertItemToListBox(iKeyItem, -1);
				this.SetProgressBar(++checkedCount);
				this.ShowErrBox(iKeyItem, true);
				ListBoxItemEx serviceItem = new ListBoxItemEx("12", "", "检测卡控件服务", "控件服务", "检测并安全组件的服务状态是否正常.", "L12");
				serviceItem.Parent = keyCategory;
				keyCategory.SubItems.Add("12");
				this.map.Add("12", serviceItem);
				int serviceStatus = iKeyUtil.IsServiceStatusOK();
				try
				{
					// The service is checked when installation passed or when an update is pending
					// (Options 1 or 2), since the component is installed in both cases.
					if (iKeyItem.ErrorFlag == 0 || iKeyItem.Options == 1 || iKeyItem.Options == 2)
					{
						if (serviceStatus == 0)
						{
							serviceItem.ErrorFlag = 0;
							serviceItem.Result = "安全控件服务正常!";
						}
						else
						{
							serviceItem.ErrorFlag = 2;
							serviceItem.Result = "失败!";
							// Status codes -1, -2 and -3 each get a specific message pointing at
							// the restart button; any other nonzero code gets a generic one.
							if (serviceStatus == -1)
							{
								serviceItem.ErrMsg = "卡控件服务未启动,请点\"" + this.restart_btn.Text.Trim() + "\"按钮解决!";
							}
							else if (serviceStatus == -2)
							{
								serviceItem.ErrMsg = "卡控件进程未找到,请点\"" + this.restart_btn.Text.Trim() + "\"按钮解决!";
							}
							else if (serviceStatus == -3)
							{
								serviceItem.ErrMsg = "卡控件服务未安装或被破坏,请点\"" + this.restart_btn.Text.Trim() + "\"按钮解决!";
							}
							else
							{
								serviceItem.ErrMsg = "卡控件服务出现未知的问题!";
							}
						}
					}
					else
					{
						serviceItem.ErrorFlag = 2;
						serviceItem.Result = "失败!";
						serviceItem.ErrMsg = "卡控件服务未安装或安装错误.请先参照上一项处理.";
					}
				}
				catch (Exception ex)
				{
					this.logger.WriteErrLog("StartCheck:12->", ex);
					serviceItem.ErrorFlag = 2;
					serviceItem.Result = "失败!";
					serviceItem.ErrMsg += ex.Message;
				}
				this.InsertItemToListBox(serviceItem, -1);
				this.SetProgressBar(++checkedCount);
				this.ShowErrBox(serviceItem, true);
				ListBoxItemEx cardItem = new ListBoxItemEx("13", "", "检测用户卡", "用户卡", "检测用户卡(或U-Key)是否能读取信息.", "L13");
				cardItem.Parent = keyCategory;
				keyCategory.SubItems.Add("13");
				this.map.Add("13", cardItem);
				// The card check runs only when the service row passed.
				if (this.map["12"].ErrorFlag == 0)
				{
					string wssHostName = ConfigurationUtil.GetWssHostName();
					int wssPort = ConfigurationUtil.GetWssPort();
					try
					{
						CheckWebSocketDelegate checkWebSocketDelegate = new CheckWebSocketDelegate(this.CheckWebSocket);
						// CheckWebSocket runs asynchronously, and the WebSocketClient it creates
						// gets this form and the row, so it can update cardItem after
						// CheckWebSocket returns.
						IAsyncResult asyncResult = checkWebSocketDelegate.BeginInvoke(cardItem, wssHostName, wssPort, null, null);
						// Waits up to 10 s, polling once a second, for CheckWebSocket to return.
						for (int i = 0; i < 10; i++)
						{
							if (asyncResult.IsCompleted)
							{
								break;
							}
							Thread.Sleep(1000);
						}
						// Then waits up to another 10 s for the row to settle on 0 or 2, since a
						// successful Start only leaves it at 1.
						for (int i = 0; i < 10; i++)
						{
							if (cardItem.ErrorFlag == 2 || cardItem.ErrorFlag == 0)
							{
								break;
							}
							Thread.Sleep(1000);
						}
						// A call still running, or a flag still at 1 after both waits, becomes a
						// timeout failure naming the configured port.
						if (!asyncResult.IsCompleted || cardItem.ErrorFlag == 1)
						{
							cardItem.ErrorFlag = 2;
							cardItem.ErrMsg = "调用或连接超时,请首先查看安全组件本地日志...\n日志无连接记录,请检查系统防火墙或安全组件是否拦截了" + wssPort + "端口.";
						}
						// EndInvoke is called only on a finished call so it does not block. It
						// also rethrows any exception from CheckWebSocket into the catch below.
						if (asyncResult.IsCompleted)
						{
							checkWebSocketDelegate.EndInvoke(asyncResult);
						}
					}
					catch (Exception ex)
					{
						this.logger.WriteErrLog("StartCheck:13->", ex);
						cardItem.ErrorFlag = 2;
						cardItem.Result = "失败!";
						cardItem.ErrMsg += ex.Message;
					}
				}
				else
				{
					cardItem.ErrorFlag = 2;
					cardItem.Result = "失败!";
					cardItem.ErrMsg = "卡控件服务启动,无法连接服务.请先参照上一项来处理.";
				}
				this.InsertItemToListBox(cardItem, -1);
				this.SetProgressBar(++checkedCount);
				this.ShowErrBox(cardItem, true);
				// Categories collapse after the checks so only category rows remain listed;
				// failures stay visible in the error panel.
				this.OpenTree(keyCategory, false);
			}
			this.OpenTree(systemCategory, false);
			this.OpenTree(networkCategory, false);
			this.RefreshListBox();
			this.SetAllCheckBtnState(true);
			this.SetRestartBtnState(true);
		}

		/// <summary>
		/// A failed Start closes the client and marks the row as failed. A successful Start only
		/// marks it 1 (in progress), and the final result is left to the client holding boxItem.
		/// </summary>
		private void CheckWebSocket(ListBoxItemEx boxItem, string wssHostName, int wssPort)
		{
			WebSocketClient webSocketClient = new WebSocketClient(this, boxItem, wssHostName, wssPort, "/");
			try
			{
				webSocketClient.Start();
				boxItem.ErrorFlag = 1;
				boxItem.Result = "检测中...;";
			}
			catch (Exception ex)
			{
				webSocketClient.Close();
				boxItem.ErrorFlag = 2;
				boxItem.Result = "失败!";
				boxItem.ErrMsg = "连接安全组件服务失败!\n" + ex.Message;
			}
		}

		/// <summary>
		/// Clears the list, map and error panel, then adds the category rows: system "0" and
		/// network "2" always, and key "1" only outside scene 1. StartCheck looks these IDs up in
		/// map, so this must run before every check.
		/// </summary>
		[STAThread]
		private void AddCheckItems()
		{
			this.listBox.Items.Clear();
			this.map.Clear();
			this.pictureBox1.Items.Clear();
			// With a null item this only resets the compact layout and, since the panel is now
			// empty, disables the fix button.
			this.ShowErrBox(null, false);
			ListBoxItemEx systemCategory = new ListBoxItemEx("0", Resources.Str_L0_Titel);
			systemCategory.ImgResName = "L0";
			this.listBox.Items.Add(systemCategory);
			this.map.Add("0", systemCategory);
			ListBoxItemEx networkCategory = new ListBoxItemEx("2", Resources.Str_L2_Titel);
			networkCategory.ImgResName = "L2";
			this.listBox.Items.Add(networkCategory);
			this.map.Add("2", networkCategory);
			if (this.scene != 1)
			{
				ListBoxItemEx keyCategory = new ListBoxItemEx("1", Resources.Str_L1_Titel);
				keyCategory.ImgResName = "L1";
				this.listBox.Items.Add(keyCategory);
				this.map.Add("1", keyCategory);
			}
			this.listBox.Focus();
		}

		/// <summary>
		/// Asks for confirmation on the UI thread, then runs the parameterless repair on a
		/// thread-pool thread.
		/// </summary>
		private void Fix_QP(object sender, EventArgs e)
		{
			DialogResult dialogResult = MessageBox.Show(this, "该操作将会完全卸载“单一窗口”和“QP”应用程序，是否要继续？\n" + "如弹出QP的移除界面，请点击 [ 确定 ] 或 [ OK ] 按钮。", "警告:", MessageBoxButtons.YesNo);
			if (DialogResult.Yes == dialogResult)
			{
				FixQPCallback fixQPCallback = new FixQPCallback(this.Fix_QP);
				fixQPCallback.BeginInvoke(null, null);
			}
		}

		/// <summary>
		/// Collects each step's error into one string and keeps running later steps after a
		/// failure; the final box reports success only if no step added text.
		/// </summary>
		private void Fix_QP()
		{
			string errors = string.Empty;
			// dfsvc.exe, the ClickOnce deployment service process, is stopped both before the
			// uninstall and again after the cache cleanup.
			if (!this.winUtil.KillDfsvc())
			{
				errors += "停止dfsvc.exe进程报错;\r\n";
			}
			List<RegistryKey> list = RegUtil.FindUninstallByDisplayName("电子口岸预录入客户端");
			// If no entry matches the plain display name, it tries names with suffixes " - 1 "
			// through " - 9 " and stops at the first suffix that matches.
			if (list.Count == 0)
			{
				this.logger.WriteInfoLog("Fix_QP->未检测到安装了QP或者专业版.");
				for (int i = 1; i < 10; i++)
				{
					list = RegUtil.FindUninstallByDisplayName("电子口岸预录入客户端 - " + i + " ");
					if (list.Count > 0)
					{
						break;
					}
				}
			}
			if (list.Count > 0)
			{
				for (int j = 0; j < list.Count; j++)
				{
					// Waits 500 ms between consecutive uninstalls.
					if (j > 0)
					{
						Thread.Sleep(500);
					}
					string keyName = string.Empty;
					RegistryKey registryKey = list[j];
					try
					{
						string uninstallString = Convert.ToString(registryKey.GetValue("UninstallString"));
						this.winUtil.UninstallClickOnce(uninstallString);
						// keyName is set only after UninstallClickOnce returns, so the registry
						// entry is removed only for entries whose uninstaller was launched.
						keyName = list[j].Name;
					}
					finally
					{
						if (registryKey != null)
						{
							registryKey.Dispose();
						}
					}
					if (!string.IsNullOrEmpty(keyName))
					{
						// Splits the full key path at the last backslash, so "...\Uninstall\abc"
						// gives the parent "...\Uninstall", opened writable, and the leaf "abc",
						// whose tree is deleted if it still exists.
						int separator = keyName.LastIndexOf("\\");
						using (RegistryKey parentKey = RegUtil.OpenSubKey(keyName.Substring(0, separator), true))
						{
							Console.WriteLine(parentKey.Name);
							registryKey = parentKey.OpenSubKey(keyName.Substring(separator + 1));
							if (registryKey != null)
							{
								registryKey.Close();
								parentKey.DeleteSubKeyTree(keyName.Substring(separator + 1));
							}
						}
					}
				}
			}
			if (!this.winUtil.CleanOnlineAppCache())
			{
				errors += "清理缓存失败;\r\n";
			}
			if (!this.winUtil.KillDfsvc())
			{
				errors += "停止dfsvc.exe进程报错;\r\n";
			}
			if (!this.winUtil.DeleteClickOnceApps())
			{
				errors += "清理Apps目录内容出错;\r\n";
			}
			this.winUtil.DeleteClickOnceStartMenuIcon();
			this.winUtil.DeleteClickOnceDesktopIcon();
			// The start-menu and desktop icon removals above do not feed into errors.
			if (string.IsNullOrEmpty(errors))
			{
				this.ShowMessageBox("专业版环境修复完成!", "完成");
			}
			else
			{
				this.ShowMessageBox("错误:" + errors, "错误");
			}
		}

		/// <summary>
		/// Runs on the UI thread. It walks every map entry and, for each failing one, either
		/// performs a repair or adds an advice line, then shows all lines in one message box.
		/// Failing means flag 2, or item "11" with flag 1 and a pending update.
		/// </summary>
		private void FixProblems(object sender, EventArgs e)
		{
			List<string> list = new List<string>();
			foreach (KeyValuePair<string, ListBoxItemEx> current in this.map)
			{
				bool serviceFailed;
				bool iKeyFailed;
				if (current.Value.ErrorFlag == 2 || (current.Value.ErrorFlag == 1 && "11".Equals(current.Value.ID) && (current.Value.Options == 1 || current.Value.Options == 2)))
				{
					switch (current.Key)
					{
					case "01":
						list.Add("您的操作系统类型或版本不被支持!");
						continue;
					case "02":
						list.Add("您可能使用了过度精简版的操作系统,或者关闭了关键的系统安全组件服务!");
						continue;
					// The resolution row gets no advice line here.
					case "03":
						continue;
					case "21":
					{
						string recommendsBrowser = this.browserUtil.GetRecommendsBrowser(this.winUtil);
						string downloadUrl = this.browserUtil.GetBrowserDownloadUrl(recommendsBrowser);
						string advice = "未检测到支持的浏览器版本,建议安装";
						if (recommendsBrowser != null)
						{
							advice = advice + recommendsBrowser + "浏览器!";
							if (!string.IsNullOrEmpty(downloadUrl))
							{
								advice = advice + " 推荐下载地址:[" + downloadUrl + "]";
								// Opens the download page through explorer.exe only when a
								// recommendation and a download URL both exist.
								Process.Start("explorer.exe", downloadUrl);
							}
						}
						else
						{
							advice += "Chrome或FireFox浏览器!";
						}
						list.Add(advice);
						continue;
					}
					// A successful DNS repair updates the row in map but adds no advice line.
					case "24":
					{
						NetUtil netUtil = new NetUtil();
						if (netUtil.FixDNS())
						{
							this.map["24"].Result = "已修复!";
							this.map["24"].ErrorFlag = 0;
							continue;
						}
						continue;
					}
					case "11":
					{
						// With a pending update it runs IKeyUpdate. Otherwise it uses the
						// configured download URL, replaced by the update feed's URL when that
						// feed returns parseable JSON.
						if (this.map["11"].Options == 1 || this.map["11"].Options == 2)
						{
							this.IKeyUpdate();
							continue;
						}
						string downloadUrl = ConfigurationUtil.GetIKeyDownloadUrl();
						string iKeyCheckUpdateUrl = ConfigurationUtil.GetIKeyCheckUpdateUrl();
						if (iKeyCheckUpdateUrl != null && !string.IsNullOrEmpty(iKeyCheckUpdateUrl))
						{
							string page = this.GetPage(iKeyCheckUpdateUrl);
							if (page != null && !string.IsNullOrEmpty(page))
							{
								try
								{
									UpdateInfo updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(page);
									downloadUrl = updateInfo.UpdateUrl;
								}
								catch (JsonException ex)
								{
									this.logger.WriteErrLog("FixProblems->更新信息格式错误,地址:" + iKeyCheckUpdateUrl, ex);
								}
							}
						}
						// The URL is copied to the clipboard and opened, and the advice line
						// mentions both.
						Clipboard.SetDataObject(downloadUrl);
						Process.Start("explorer.exe", downloadUrl);
						list.Add("未检测到安全组件,请下载并安装安全组件,地址:[" + downloadUrl + "],下载界面已为您打开.");
						continue;
					}
					case "12":
						// A missing "11" row counts as a failed install, so no service restart is
						// attempted.
						if (!this.map.ContainsKey("11"))
						{
							iKeyFailed = true;
						}
						else
						{
							iKeyFailed = !(this.map["11"].ErrorFlag == 0);
						}
						if (!iKeyFailed)
						{
							IKeyUtil iKeyUtil = new IKeyUtil();
							if (iKeyUtil.RestartServer(true))
							{
								list.Add("组件的服务问题修复成功,请重启您的计算机!");
							}
							else
							{
								list.Add("组件的服务问题未能成功修复,请试试重启计算机,再次修复,如果仍然无法修复,请重新安装卡控件!");
							}
						}
						continue;
					case "13":
						if (!this.map.ContainsKey("12"))
						{
							serviceFailed = true;
						}
						else
						{
							serviceFailed = !(this.map["12"].ErrorFlag == 0);
						}
						if (!serviceFailed)
						{
							// Two numeric codes in the card row's ErrMsg select specific advice
							// lines; any other message falls back to advice about the configured
							// port.
							if (this.map.ContainsKey("13") && this.map["13"].ErrorFlag != 0 && this.map["13"].ErrMsg.Contains("50200"))
							{
								list.Add("请插入海关安全介质.");
							}
							else if (this.map.ContainsKey("13") && this.map["13"].ErrorFlag != 0 && this.map["13"].ErrMsg.Contains("51590"))
							{
								list.Add("请插入海关安全介质,并且重启计算机后再试.");
							}
							else
							{
								int wssPort = ConfigurationUtil.GetWssPort();
								list.Add("可能是您系统防火墙,或者安全软件,拦截了安全组件的端口:" + wssPort);
							}
						}
						continue;
					}
				}
			}
			if (list.Count > 0)
			{
				string message = string.Empty;
				foreach (string line in list)
				{
					if (message.Length > 0)
					{
						message += "\r\n";
					}
					message += line;
				}
				this.ShowMessageBox(message, "修复说明:");
			}
			else
			{
				this.ShowMessageBox("不需要修复!", "提示:");
			}
			// The fix button stays off after one run until the next check re-enables it through
			// ShowErrBox.
			this.SetFixBtnState(false);
		}

		/// <summary>
		/// Shows the window first, so a tray-menu click also reveals it, and returns if a check is
		/// already running. It sets and persists scene 0, rebuilds the categories, then starts
		/// StartCheck on a thread-pool thread.
		/// </summary>
		private void Check(object sender, EventArgs e)
		{
			this.ShowWindow();
			if (!this.check_btn.Enabled)
			{
				return;
			}
			this.scene = 0;
			this.progressBar.Maximum = 8;
			this.SaveScene(this.scene);
			this.AddCheckItems();
			CheckDelegate checkDelegate = new CheckDelegate(this.StartCheck);
			checkDelegate.BeginInvoke(null, null);
		}

		/// <summary>
		/// Same as Check but with scene 1 and a progress maximum of 3.
		/// </summary>
		private void Check_Nocard(object sender, EventArgs e)
		{
			this.ShowWindow();
			if (!this.check_nocard_btn.Enabled)
			{
				return;
			}
			this.scene = 1;
			this.progressBar.Maximum = 3;
			this.SaveScene(this.scene);
			this.AddCheckItems();
			CheckDelegate checkDelegate = new CheckDelegate(this.StartCheck);
			checkDelegate.BeginInvoke(null, null);
		}

		private void RestartServer(object sender, EventArgs e)
		{
			this.ShowWindow();
			string caption = this.restart_btn.Text;
			// Refuses only when the last check produced an item "11" with a flag other than 0 or
			// -1. Without a prior check, no "11" exists and the restart is attempted.
			if (this.map.ContainsKey("11") && this.map["11"].ErrorFlag != 0 && this.map["11"].ErrorFlag != -1)
			{
				this.ShowMessageBox("尚未安装卡控件!请执行[" + this.fix_btn.Text.Trim() + "]", "提示:");
			}
			else
			{
				try
				{
					// Runs on the UI thread, so the window does not respond during the restart and
					// the 3 s pause that follows success.
					try
					{
						this.restart_btn.Text = "请稍后...";
						this.SetAllCheckBtnState(false);
						this.restart_btn.Enabled = false;
						IKeyUtil iKeyUtil = new IKeyUtil();
						if (iKeyUtil.RestartServer(true))
						{
							Thread.Sleep(3000);
							this.ShowMessageBox("重启卡控件服务成功", "提示:");
						}
						else
						{
							this.ShowMessageBox("重启卡控件服务失败!请重启计算机,再次修复,如果仍然修复失败,请重新安装卡控件!", "提示");
						}
					}
					catch (Exception ex)
					{
						this.logger.WriteErrLog("RestartServer报错:->", ex);
					}
				}
				finally
				{
					// Always restores the buttons and caption, and rebuilds the categories, which
					// discards the previous check results.
					this.SetAllCheckBtnState(true);
					this.restart_btn.Enabled = true;
					this.restart_btn.Text = caption;
					this.AddCheckItems();
				}
			}
		}

		/// <summary>
		/// Runs BrowserUtil.CleanCache(true) on a thread-pool thread; its returned dictionary is
		/// not read here.
		/// </summary>
		private void CleanCache(object sender, EventArgs e)
		{
			CleanCacheCallBack cleanCacheCallBack = new CleanCacheCallBack(this.browserUtil.CleanCache);
			cleanCacheCallBack.BeginInvoke(true, null, null);
		}

		/// <summary>
		/// Disposing first hides and releases the tray icon through the Dispose override.
		/// Environment.Exit then ends the process, since FormClosing would turn a user close into a
		/// hide.
		/// </summary>
		private void Exit(object sender, EventArgs e)
		{
			base.Dispose();
			Environment.Exit(0);
		}

		/// <summary>
		/// Toggles the window: it shows it if hidden or not in the normal state, and hides it
		/// otherwise. Both the tray menu item and a left click on the tray icon use it.
		/// </summary>
		private void Show(object sender, EventArgs e)
		{
			if (!base.Visible || base.WindowState != FormWindowState.Normal)
			{
				this.ShowWindow();
			}
			else
			{
				this.HideWindow();
			}
		}

		/// <summary>
		/// Does nothing when the window is already visible and normal; otherwise the tray menu item
		/// switches to "隐藏".
		/// </summary>
		private void ShowWindow()
		{
			if (!base.Visible || base.WindowState != FormWindowState.Normal)
			{
				base.ShowInTaskbar = true;
				base.Show();
				base.WindowState = FormWindowState.Normal;
				this.ShowToolStripMenuItem.Text = "隐藏";
				this.listBox.Focus();
			}
		}

		private void HideWindow()
		{
			base.ShowInTaskbar = false;
			this.Hide();
			base.WindowState = FormWindowState.Minimized;
			this.ShowToolStripMenuItem.Text = "显示";
		}

		/// <summary>
		/// Only the left button toggles the window; the right button is left to the tray icon's
		/// ContextMenuStrip.
		/// </summary>
		private void notifyIcon1_MouseClick(object sender, EventArgs e)
		{
			if (e is MouseEventArgs)
			{
				if (((MouseEventArgs)e).Button == MouseButtons.Left)
				{
					this.Show(null, null);
				}
			}
		}

		/// <summary>
		/// A user or owner close is cancelled and turned into a hide, so the tray process keeps
		/// running. Other reasons, such as Windows shutting down, close normally.
		/// </summary>
		private void HelperMainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (e.CloseReason == CloseReason.UserClosing || e.CloseReason == CloseReason.FormOwnerClosing)
			{
				e.Cancel = true;
				this.HideWindow();
			}
		}

		/// <summary>
		/// A click toggles a category only when its X lies in the band 670–710 of the selected
		/// category row; OpenTree opens it unless Options is already 1.
		/// </summary>
		private void listBox_Click(object sender, EventArgs e)
		{
			if (this.listBox.SelectedIndex >= 0 && this.listBox.Items.Count > 0)
			{
				ListBoxItemEx item = (ListBoxItemEx)this.listBox.Items[this.listBox.SelectedIndex];
				if (item.isCategory && ((MouseEventArgs)e).X > 670 && ((MouseEventArgs)e).X < 710)
				{
					this.OpenTree(item, item.Options != 1);
				}
			}
		}

		/// <summary>
		/// Shows a hand cursor over the same X band when the selected row is a category.
		/// </summary>
		private void listBox_Move(object sender, MouseEventArgs e)
		{
			if (this.listBox.SelectedIndex >= 0 && this.listBox.Items.Count > 0)
			{
				ListBoxItemEx item = (ListBoxItemEx)this.listBox.Items[this.listBox.SelectedIndex];
				if (item.isCategory && e.X > 670 && e.X < 710)
				{
					this.listBox.Cursor = Cursors.Hand;
				}
				else
				{
					this.listBox.Cursor = Cursors.Default;
				}
			}
		}

		private string FormatVerString(string verStr)
		{
			while (verStr.Split('.').Length < 4)
			{
				verStr += ".0";
			}
			return verStr;
		}

		/// <summary>
		/// Depends on CheckIKeyUpdate having stored UpdateUrl and Info in row "11". A forced update
		/// (Options 2) offers only OK. The installer is saved to the Desktop and started with
		/// "runas" when the user is not an administrator. WaitForExit then blocks the UI thread,
		/// since FixProblems calls this.
		/// </summary>
		private void IKeyUpdate()
		{
			if (this.map["11"].ExtParams.ContainsKey("UpdateUrl"))
			{
				DialogResult dialogResult = MessageBox.Show(((this.map["11"].ExtParams["Info"] != null && !string.IsNullOrEmpty(this.map["11"].ExtParams["Info"])) ? (this.map["11"].ExtParams["Info"] + "\r\n") : "") + "是否现在下载卡控件更新包?", "更新:", (this.map["11"].Options == 2) ? MessageBoxButtons.OK : MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
				if (DialogResult.OK == dialogResult)
				{
					string downloadUrl = this.map["11"].ExtParams["UpdateUrl"];
					FileInfo fileInfo = this.DownloadFile(downloadUrl);
					if (fileInfo != null && fileInfo.Exists)
					{
						try
						{
							ProcessStartInfo processStartInfo = new ProcessStartInfo();
							processStartInfo.LoadUserProfile = true;
							processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
							processStartInfo.UseShellExecute = true;
							WindowsIdentity current = WindowsIdentity.GetCurrent();
							WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
							if (!windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
							{
								processStartInfo.Verb = "runas";
							}
							processStartInfo.FileName = fileInfo.FullName;
							Process process = Process.Start(processStartInfo);
							process.WaitForExit();
						}
						catch (Exception ex)
						{
							this.logger.WriteErrLog("IKeyUpdate->卡控件,更新错误!", ex);
							this.ShowMessageBox("运行卡控件更新包出错!\r\n" + ex.Message, "错误:");
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the newer version string, or null when there is no URL, the page is empty, the
		/// JSON is invalid, the version is not newer, or no row "11" exists. ExtParams.Add would
		/// throw on a second call for the same row, and StartCheck calls this once per fresh row.
		/// </summary>
		private string CheckIKeyUpdate(string currVerStr)
		{
			string iKeyCheckUpdateUrl = ConfigurationUtil.GetIKeyCheckUpdateUrl();
			if (iKeyCheckUpdateUrl != null && !string.IsNullOrEmpty(iKeyCheckUpdateUrl))
			{
				string page = this.GetPage(iKeyCheckUpdateUrl);
				if (page != null && !string.IsNullOrEmpty(page))
				{
					UpdateInfo updateInfo;
					try
					{
						updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(page);
					}
					catch (JsonException ex)
					{
						this.logger.WriteErrLog("CheckIKeyUpdate->更新信息格式错误,地址:" + iKeyCheckUpdateUrl, ex);
						return null;
					}
					Version newVersion = new Version(this.FormatVerString(updateInfo.Ver));
					Version currVersion = new Version(this.FormatVerString(currVerStr));
					if (newVersion > currVersion && this.map.ContainsKey("11"))
					{
						this.map["11"].ExtParams.Add("UpdateUrl", updateInfo.UpdateUrl);
						if (updateInfo.Info == null || string.IsNullOrEmpty(updateInfo.Info))
						{
							updateInfo.Info = "";
						}
						this.map["11"].ExtParams.Add("Info", updateInfo.Info);
						this.map["11"].Options = (updateInfo.Force ? 2 : 1);
						return updateInfo.Ver;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// The designer sets the interval to 21600000 ms, which is a helper-update check every six
		/// hours.
		/// </summary>
		private void timer1_Tick(object sender, EventArgs e)
		{
			this.CheckUpdate();
		}

		/// <summary>
		/// Null sender and e suppress the "already latest" message; only button and menu clicks
		/// pass a non-null e.
		/// </summary>
		private void CheckUpdate()
		{
			this.CheckUpdate(null, null);
		}

		private void CheckUpdate(object sender, EventArgs e)
		{
			string iKeyHelperCheckUpdateUrl = ConfigurationUtil.GetIKeyHelperCheckUpdateUrl();
			string page = this.GetPage(iKeyHelperCheckUpdateUrl);
			if (page != null && !string.IsNullOrEmpty(page))
			{
				UpdateInfo updateInfo;
				try
				{
					updateInfo = JsonConvert.DeserializeObject<UpdateInfo>(page);
				}
				catch (JsonException ex)
				{
					this.logger.WriteErrLog("CheckUpdate->更新信息格式错误,地址:" + iKeyHelperCheckUpdateUrl, ex);
					return;
				}
				// Unlike CheckIKeyUpdate, these strings are not padded, so both must be valid
				// Version strings, and a parse failure here is not caught.
				Version newVersion = new Version(updateInfo.Ver);
				string current_version = ConfigurationUtil.IKeyHelperVer();
				Version currVersion = new Version(current_version);
				if (newVersion > currVersion)
				{
					DialogResult dialogResult = MessageBox.Show(((updateInfo.Info != null && !string.IsNullOrEmpty(updateInfo.Info)) ? (updateInfo.Info + "\r\n") : "") + "是否现在下载更新包?", "更新:", MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
					if (DialogResult.OK == dialogResult)
					{
						try
						{
							FileInfo fileInfo = this.DownloadFile(updateInfo.UpdateUrl);
							if (fileInfo != null && fileInfo.Exists)
							{
								ProcessStartInfo processStartInfo = new ProcessStartInfo();
								processStartInfo.LoadUserProfile = true;
								processStartInfo.WorkingDirectory = Environment.CurrentDirectory;
								processStartInfo.UseShellExecute = true;
								WindowsIdentity current = WindowsIdentity.GetCurrent();
								WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
								if (!windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator))
								{
									processStartInfo.Verb = "runas";
								}
								processStartInfo.FileName = fileInfo.FullName;
								// After starting the installer it waits 500 ms, then disposes the
								// form and ends this process.
								Process.Start(processStartInfo);
								Thread.Sleep(500);
								base.Dispose();
								Environment.Exit(0);
							}
						}
						catch (Exception ex)
						{
							this.logger.WriteErrLog("CheckUpdate->检查更新,安装更新错误!", ex);
						}
					}
				}
				else if (e != null)
				{
					this.ShowMessageBox("您已经安装了" + current_version + "版本的\"小助手\"程序!\n该版本为当前最新版.", "提示:");
				}
			}
		}

		/// <summary>
		/// Saves the file to the user's Desktop under the URL's last path segment, overwriting any
		/// existing file, copying in 2 KB chunks. A non-200 status returns null. Any exception
		/// shows an error box and also returns null.
		/// </summary>
		private FileInfo DownloadFile(string downloadUrl)
		{
			string fileName = Path.GetFileName(downloadUrl);
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(downloadUrl);
			FileInfo result;
			try
			{
				using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
				{
					if (httpWebResponse.StatusCode == HttpStatusCode.OK)
					{
						using (Stream responseStream = httpWebResponse.GetResponseStream())
						{
							using (Stream stream = new FileStream(folderPath + "\\" + fileName, FileMode.Create))
							{
								byte[] buffer = new byte[2048];
								for (int i = responseStream.Read(buffer, 0, buffer.Length); i > 0; i = responseStream.Read(buffer, 0, buffer.Length))
								{
									stream.Write(buffer, 0, i);
								}
								stream.Flush();
							}
						}
						result = new FileInfo(folderPath + "\\" + fileName);
					}
					else
					{
						result = null;
					}
				}
			}
			catch (Exception ex)
			{
				this.ShowMessageBox("下载安装包出错!\r\n" + ex.Message, "错误:");
				result = null;
			}
			return result;
		}

		/// <summary>
		/// Returns the body decoded as UTF-8, or "" after logging any failure, including a null or
		/// invalid URL, so callers test for empty rather than catch.
		/// </summary>
		public string GetPage(string requestUrl)
		{
			string result;
			try
			{
				HttpWebRequest httpWebRequest = WebRequest.Create(requestUrl) as HttpWebRequest;
				CookieContainer cookieContainer = new CookieContainer();
				httpWebRequest.CookieContainer = cookieContainer;
				httpWebRequest.AllowAutoRedirect = true;
				httpWebRequest.Method = "GET";
				httpWebRequest.ContentType = "application/json";
				using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
				{
					using (Stream responseStream = httpWebResponse.GetResponseStream())
					{
						using (StreamReader streamReader = new StreamReader(responseStream, Encoding.UTF8))
						{
							result = streamReader.ReadToEnd();
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.logger.WriteErrLog("GetPage->获取更新信息失败,地址:" + requestUrl, ex);
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Stores scene as a single byte; Convert.ToByte throws for values outside 0–255.
		/// </summary>
		private void SaveScene(int scene)
		{
			byte[] contents = new byte[]
			{
				Convert.ToByte(scene)
			};
			File.WriteAllBytes(this.scene_file, contents);
		}

		/// <summary>
		/// A missing file, or one that is not exactly one byte long, yields scene 0.
		/// </summary>
		private int LoadScene()
		{
			int result;
			if (!File.Exists(this.scene_file))
			{
				result = 0;
			}
			else
			{
				byte[] bytes = File.ReadAllBytes(this.scene_file);
				if (bytes == null || bytes.Length != 1)
				{
					result = 0;
				}
				else
				{
					result = Convert.ToInt16(bytes[0]);
				}
			}
			return result;
		}

		/// <summary>
		/// The tray icon is hidden before disposal so it does not linger in the notification area,
		/// whatever the value of disposing.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.notifyIcon1 != null)
			{
				this.notifyIcon1.Visible = false;
				this.notifyIcon1.Dispose();
			}
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls and wires events: the buttons and tray menu items share handlers
		/// (Check, Check_Nocard, RestartServer, CheckUpdate, CleanCache). The fix button starts
		/// disabled, and the update timer starts enabled.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager componentResourceManager = new ComponentResourceManager(typeof(HelperMainForm));
			this.label1 = new Label();
			this.notifyIcon1 = new NotifyIcon(this.components);
			this.contextMenuStrip1 = new ContextMenuStrip(this.components);
			this.ShowToolStripMenuItem = new ToolStripMenuItem();
			this.清理浏览器缓存ToolStripMenuItem = new ToolStripMenuItem();
			this.CheckToolStripMenuItem = new ToolStripMenuItem();
			this.无卡用户环境检测ToolStripMenuItem = new ToolStripMenuItem();
			this.重启卡控件ToolStripMenuItem = new ToolStripMenuItem();
			this.检查更新ToolStripMenuItem = new ToolStripMenuItem();
			this.ExitToolStripMenuItem = new ToolStripMenuItem();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.pictureBox2 = new PictureBox();
			this.clean_btn = new Button();
			this.check_btn = new Button();
			this.pictureBox3 = new PictureBox();
			this.fix_btn = new Button();
			this.restart_btn = new Button();
			this.label3 = new Label();
			this.check_update_btn = new Button();
			this.check_nocard_btn = new Button();
			this.fix_qp_btn = new Button();
			this.label4 = new Label();
			this.label5 = new Label();
			this.pictureBox4 = new PictureBox();
			this.btnToolTip = new ToolTip(this.components);
			this.progressBar = new MyProgressBar();
			this.listBox = new ListBoxEx();
			this.pictureBox1 = new ErrorBox();
			this.contextMenuStrip1.SuspendLayout();
			((ISupportInitialize)this.pictureBox2).BeginInit();
			((ISupportInitialize)this.pictureBox3).BeginInit();
			((ISupportInitialize)this.pictureBox4).BeginInit();
			((ISupportInitialize)this.pictureBox1).BeginInit();
			base.SuspendLayout();
			this.label1.AutoSize = true;
			this.label1.BackColor = Color.FromArgb(242, 242, 242);
			this.label1.Font = new Font("微软雅黑", 15.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.label1.Location = new Point(347, 16);
			this.label1.Name = "label1";
			this.label1.Size = new Size(264, 28);
			this.label1.TabIndex = 1;
			this.label1.Text = "中国国际贸易单一窗口助手";
			this.notifyIcon1.ContextMenuStrip = this.contextMenuStrip1;
			this.notifyIcon1.Icon = (Icon)componentResourceManager.GetObject("notifyIcon1.Icon");
			this.notifyIcon1.Text = "单一窗口\r\n安全组件助手";
			this.notifyIcon1.Visible = true;
			this.notifyIcon1.MouseClick += new MouseEventHandler(this.notifyIcon1_MouseClick);
			this.contextMenuStrip1.Items.AddRange(new ToolStripItem[]
			{
				this.ShowToolStripMenuItem,
				this.清理浏览器缓存ToolStripMenuItem,
				this.CheckToolStripMenuItem,
				this.无卡用户环境检测ToolStripMenuItem,
				this.重启卡控件ToolStripMenuItem,
				this.检查更新ToolStripMenuItem,
				this.ExitToolStripMenuItem
			});
			this.contextMenuStrip1.Name = "contextMenuStrip1";
			this.contextMenuStrip1.Size = new Size(173, 158);
			this.ShowToolStripMenuItem.Name = "ShowToolStripMenuItem";
			this.ShowToolStripMenuItem.Size = new Size(172, 22);
			this.ShowToolStripMenuItem.Text = "显示";
			this.ShowToolStripMenuItem.Click += new EventHandler(this.Show);
			this.清理浏览器缓存ToolStripMenuItem.Name = "清理浏览器缓存ToolStripMenuItem";
			this.清理浏览器缓存ToolStripMenuItem.Size = new Size(172, 22);
			this.清理浏览器缓存ToolStripMenuItem.Text = "清理浏览器缓存";
			this.清理浏览器缓存ToolStripMenuItem.Click += new EventHandler(this.CleanCache);
			this.CheckToolStripMenuItem.Name = "CheckToolStripMenuItem";
			this.CheckToolStripMenuItem.Size = new Size(172, 22);
			this.CheckToolStripMenuItem.Text = "有卡用户环境检测";
			this.CheckToolStripMenuItem.Click += new EventHandler(this.Check);
			this.无卡用户环境检测ToolStripMenuItem.Name = "无卡用户环境检测ToolStripMenuItem";
			this.无卡用户环境检测ToolStripMenuItem.Size = new Size(172, 22);
			this.无卡用户环境检测ToolStripMenuItem.Text = "无卡用户环境检测";
			this.无卡用户环境检测ToolStripMenuItem.Click += new EventHandler(this.Check_Nocard);
			this.重启卡控件ToolStripMenuItem.Name = "重启卡控件ToolStripMenuItem";
			this.重启卡控件ToolStripMenuItem.Size = new Size(172, 22);
			this.重启卡控件ToolStripMenuItem.Text = "重启卡控件";
			this.重启卡控件ToolStripMenuItem.Click += new EventHandler(this.RestartServer);
			this.检查更新ToolStripMenuItem.Name = "检查更新ToolStripMenuItem";
			this.检查更新ToolStripMenuItem.Size = new Size(172, 22);
			this.检查更新ToolStripMenuItem.Text = "检查更新";
			this.检查更新ToolStripMenuItem.Click += new EventHandler(this.CheckUpdate);
			this.ExitToolStripMenuItem.Name = "ExitToolStripMenuItem";
			this.ExitToolStripMenuItem.Size = new Size(172, 22);
			this.ExitToolStripMenuItem.Text = "关闭";
			this.ExitToolStripMenuItem.Click += new EventHandler(this.Exit);
			this.timer1.Enabled = true;
			this.timer1.Interval = 21600000;
			this.timer1.Tick += new EventHandler(this.timer1_Tick);
			this.pictureBox2.BackColor = Color.FromArgb(242, 242, 242);
			this.pictureBox2.Image = (Image)componentResourceManager.GetObject("pictureBox2.Image");
			this.pictureBox2.Location = new Point(304, 6);
			this.pictureBox2.Name = "pictureBox2";
			this.pictureBox2.Size = new Size(34, 48);
			this.pictureBox2.TabIndex = 12;
			this.pictureBox2.TabStop = false;
			this.clean_btn.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.clean_btn.BackColor = Color.White;
			this.clean_btn.Cursor = Cursors.Hand;
			this.clean_btn.FlatAppearance.BorderColor = Color.White;
			this.clean_btn.FlatAppearance.BorderSize = 0;
			this.clean_btn.FlatAppearance.MouseDownBackColor = Color.White;
			this.clean_btn.FlatAppearance.MouseOverBackColor = Color.White;
			this.clean_btn.FlatStyle = FlatStyle.Flat;
			this.clean_btn.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.clean_btn.ForeColor = Color.FromArgb(81, 154, 225);
			this.clean_btn.Image = Resources.btn01_0;
			this.clean_btn.ImageAlign = ContentAlignment.TopCenter;
			this.clean_btn.Location = new Point(86, 76);
			this.clean_btn.Margin = new Padding(0);
			this.clean_btn.Name = "clean_btn";
			this.clean_btn.RightToLeft = RightToLeft.No;
			this.clean_btn.Size = new Size(118, 108);
			this.clean_btn.TabIndex = 10;
			this.clean_btn.Tag = "";
			this.clean_btn.Text = "清理缓存";
			this.clean_btn.TextAlign = ContentAlignment.BottomCenter;
			this.btnToolTip.SetToolTip(this.clean_btn, "单一窗口页面功能不正常了？\r\n快试试清理缓存。把浏览器里错误的缓存文件清理掉。");
			this.clean_btn.UseVisualStyleBackColor = false;
			this.clean_btn.Click += new EventHandler(this.CleanCache);
			this.check_btn.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.check_btn.BackColor = SystemColors.ButtonHighlight;
			this.check_btn.Cursor = Cursors.Hand;
			this.check_btn.FlatAppearance.BorderColor = Color.White;
			this.check_btn.FlatAppearance.BorderSize = 0;
			this.check_btn.FlatAppearance.MouseDownBackColor = Color.White;
			this.check_btn.FlatAppearance.MouseOverBackColor = Color.White;
			this.check_btn.FlatStyle = FlatStyle.Flat;
			this.check_btn.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.check_btn.ForeColor = Color.FromArgb(81, 154, 225);
			this.check_btn.Image = Resources.btn02_0;
			this.check_btn.ImageAlign = ContentAlignment.TopCenter;
			this.check_btn.Location = new Point(211, 76);
			this.check_btn.Margin = new Padding(0);
			this.check_btn.Name = "check_btn";
			this.check_btn.Size = new Size(118, 108);
			this.check_btn.TabIndex = 4;
			this.check_btn.Text = "检测有卡环境";
			this.check_btn.TextAlign = ContentAlignment.BottomCenter;
			this.btnToolTip.SetToolTip(this.check_btn, "您要使用IC卡方式登录单一窗口进行业务办理吗？\r\n先看看环境是否准备好啦。");
			this.check_btn.UseVisualStyleBackColor = true;
			this.check_btn.Click += new EventHandler(this.Check);
			this.pictureBox3.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.pictureBox3.BackColor = Color.FromArgb(242, 242, 242);
			this.pictureBox3.Location = new Point(0, 0);
			this.pictureBox3.Name = "pictureBox3";
			this.pictureBox3.Size = new Size(913, 60);
			this.pictureBox3.TabIndex = 9;
			this.pictureBox3.TabStop = false;
			this.fix_btn.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.fix_btn.BackColor = SystemColors.ButtonHighlight;
			this.fix_btn.Cursor = Cursors.Hand;
			this.fix_btn.Enabled = false;
			this.fix_btn.FlatAppearance.BorderColor = Color.White;
			this.fix_btn.FlatAppearance.BorderSize = 0;
			this.fix_btn.FlatAppearance.MouseDownBackColor = Color.White;
			this.fix_btn.FlatAppearance.MouseOverBackColor = Color.White;
			this.fix_btn.FlatStyle = FlatStyle.Flat;
			this.fix_btn.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.fix_btn.ForeColor = Color.FromArgb(127, 127, 127);
			this.fix_btn.Image = Resources.btn05_1;
			this.fix_btn.ImageAlign = ContentAlignment.TopCenter;
			this.fix_btn.Location = new Point(461, 76);
			this.fix_btn.Margin = new Padding(0);
			this.fix_btn.Name = "fix_btn";
			this.fix_btn.Size = new Size(118, 108);
			this.fix_btn.TabIndex = 13;
			this.fix_btn.Text = "一键修复";
			this.fix_btn.TextAlign = ContentAlignment.BottomCenter;
			this.btnToolTip.SetToolTip(this.fix_btn, "检查完成后，点我就开始修复错误环境啦。");
			this.fix_btn.UseVisualStyleBackColor = true;
			this.fix_btn.Click += new EventHandler(this.FixProblems);
			this.restart_btn.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.restart_btn.BackColor = SystemColors.ButtonHighlight;
			this.restart_btn.Cursor = Cursors.Hand;
			this.restart_btn.FlatAppearance.BorderColor = Color.White;
			this.restart_btn.FlatAppearance.BorderSize = 0;
			this.restart_btn.FlatAppearance.MouseDownBackColor = Color.White;
			this.restart_btn.FlatAppearance.MouseOverBackColor = Color.White;
			this.restart_btn.FlatStyle = FlatStyle.Flat;
			this.restart_btn.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.restart_btn.ForeColor = Color.FromArgb(81, 154, 225);
			this.restart_btn.Image = Resources.btn06_0;
			this.restart_btn.ImageAlign = ContentAlignment.TopCenter;
			this.restart_btn.Location = new Point(711, 76);
			this.restart_btn.Margin = new Padding(0);
			this.restart_btn.Name = "restart_btn";
			this.restart_btn.Size = new Size(118, 108);
			this.restart_btn.TabIndex = 14;
			this.restart_btn.Text = "重启卡控件";
			this.restart_btn.TextAlign = ContentAlignment.BottomCenter;
			this.btnToolTip.SetToolTip(this.restart_btn, "登录长时间没反应？反复提示安装卡控件？快点我试试。");
			this.restart_btn.UseVisualStyleBackColor = true;
			this.restart_btn.Click += new EventHandler(this.RestartServer);
			this.label3.AutoSize = true;
			this.label3.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.label3.ForeColor = Color.FromArgb(127, 127, 127);
			this.label3.Location = new Point(100, 295);
			this.label3.Name = "label3";
			this.label3.Size = new Size(370, 20);
			this.label3.TabIndex = 16;
			this.label3.Text = "安全组件检测项目包括以下内容,您可点击\"+\"展开查看更多";
			this.check_update_btn.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.check_update_btn.BackColor = Color.FromArgb(242, 242, 242);
			this.check_update_btn.Cursor = Cursors.Hand;
			this.check_update_btn.FlatAppearance.BorderColor = Color.FromArgb(242, 242, 242);
			this.check_update_btn.FlatAppearance.BorderSize = 0;
			this.check_update_btn.FlatAppearance.MouseDownBackColor = Color.FromArgb(242, 242, 242);
			this.check_update_btn.FlatAppearance.MouseOverBackColor = Color.FromArgb(242, 242, 242);
			this.check_update_btn.FlatStyle = FlatStyle.Flat;
			this.check_update_btn.Font = new Font("微软雅黑", 9.75f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.check_update_btn.ForeColor = Color.FromArgb(81, 154, 225);
			this.check_update_btn.Image = Resources.check_update;
			this.check_update_btn.ImageAlign = ContentAlignment.TopCenter;
			this.check_update_btn.Location = new Point(811, 1);
			this.check_update_btn.Margin = new Padding(0);
			this.check_update_btn.Name = "check_update_btn";
			this.check_update_btn.Size = new Size(88, 58);
			this.check_update_btn.TabIndex = 17;
			this.check_update_btn.Text = "检查更新";
			this.check_update_btn.TextAlign = ContentAlignment.BottomCenter;
			this.check_update_btn.UseVisualStyleBackColor = false;
			this.check_update_btn.Click += new EventHandler(this.CheckUpdate);
			this.check_nocard_btn.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.check_nocard_btn.BackColor = SystemColors.ButtonHighlight;
			this.check_nocard_btn.Cursor = Cursors.Hand;
			this.check_nocard_btn.FlatAppearance.BorderColor = Color.White;
			this.check_nocard_btn.FlatAppearance.BorderSize = 0;
			this.check_nocard_btn.FlatAppearance.MouseDownBackColor = Color.White;
			this.check_nocard_btn.FlatAppearance.MouseOverBackColor = Color.White;
			this.check_nocard_btn.FlatStyle = FlatStyle.Flat;
			this.check_nocard_btn.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.check_nocard_btn.ForeColor = Color.FromArgb(81, 154, 225);
			this.check_nocard_btn.Image = Resources.btn03_0;
			this.check_nocard_btn.ImageAlign = ContentAlignment.TopCenter;
			this.check_nocard_btn.Location = new Point(336, 76);
			this.check_nocard_btn.Margin = new Padding(0);
			this.check_nocard_btn.Name = "check_nocard_btn";
			this.check_nocard_btn.Size = new Size(118, 108);
			this.check_nocard_btn.TabIndex = 18;
			this.check_nocard_btn.Text = "检测无卡环境";
			this.check_nocard_btn.TextAlign = ContentAlignment.BottomCenter;
			this.btnToolTip.SetToolTip(this.check_nocard_btn, "您要使用用户名/口令方式登录单一窗口进行业务办理吗？\r\n先看看环境是否准备好啦。");
			this.check_nocard_btn.UseVisualStyleBackColor = true;
			this.check_nocard_btn.Click += new EventHandler(this.Check_Nocard);
			this.fix_qp_btn.Anchor = (AnchorStyles.Top | AnchorStyles.Right);
			this.fix_qp_btn.BackColor = SystemColors.ButtonHighlight;
			this.fix_qp_btn.Cursor = Cursors.Hand;
			this.fix_qp_btn.FlatAppearance.BorderColor = Color.White;
			this.fix_qp_btn.FlatAppearance.BorderSize = 0;
			this.fix_qp_btn.FlatAppearance.MouseDownBackColor = Color.White;
			this.fix_qp_btn.FlatAppearance.MouseOverBackColor = Color.White;
			this.fix_qp_btn.FlatStyle = FlatStyle.Flat;
			this.fix_qp_btn.Font = new Font("微软雅黑", 12f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.fix_qp_btn.ForeColor = Color.FromArgb(81, 154, 225);
			this.fix_qp_btn.Image = Resources.btn04_0;
			this.fix_qp_btn.ImageAlign = ContentAlignment.TopCenter;
			this.fix_qp_btn.Location = new Point(586, 76);
			this.fix_qp_btn.Margin = new Padding(0);
			this.fix_qp_btn.Name = "fix_qp_btn";
			this.fix_qp_btn.Size = new Size(118, 108);
			this.fix_qp_btn.TabIndex = 19;
			this.fix_qp_btn.Text = "专业版修复";
			this.fix_qp_btn.TextAlign = ContentAlignment.BottomCenter;
			this.btnToolTip.SetToolTip(this.fix_qp_btn, "您的单一窗口专业版或QP无法启动了？点我会帮助您清理错误环境。\r\n清理后您再次点击单一窗口专业版链接或QP的桌面图标就可以启动程序啦。");
			this.fix_qp_btn.UseVisualStyleBackColor = true;
			this.fix_qp_btn.Click += new EventHandler(this.Fix_QP);
			this.label4.AutoSize = true;
			this.label4.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.label4.ForeColor = Color.FromArgb(127, 127, 127);
			this.label4.Location = new Point(100, 220);
			this.label4.Margin = new Padding(0);
			this.label4.Name = "label4";
			this.label4.Size = new Size(97, 20);
			this.label4.TabIndex = 21;
			this.label4.Text = "共检查了{0}项";
			this.label4.Visible = false;
			this.label5.AutoSize = true;
			this.label5.Font = new Font("微软雅黑", 10.5f, FontStyle.Regular, GraphicsUnit.Point, 134);
			this.label5.ForeColor = Color.FromArgb(127, 127, 127);
			this.label5.Location = new Point(184, 220);
			this.label5.Margin = new Padding(0);
			this.label5.Name = "label5";
			this.label5.Size = new Size(194, 20);
			this.label5.TabIndex = 22;
			this.label5.Text = ",以下有{0}项有问题 ,需要修复:";
			this.label5.Visible = false;
			this.pictureBox4.BackColor = Color.FromArgb(242, 242, 242);
			this.pictureBox4.Location = new Point(84, 193);
			this.pictureBox4.Name = "pictureBox4";
			this.pictureBox4.Size = new Size(746, 2);
			this.pictureBox4.TabIndex = 23;
			this.pictureBox4.TabStop = false;
			this.btnToolTip.AutomaticDelay = 20000;
			this.btnToolTip.AutoPopDelay = 32767;
			this.btnToolTip.InitialDelay = 100;
			this.btnToolTip.ReshowDelay = 100;
			this.progressBar.Anchor = (AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.progressBar.BackColor = SystemColors.Window;
			this.progressBar.Location = new Point(84, 250);
			this.progressBar.Margin = new Padding(0);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new Size(746, 8);
			this.progressBar.TabIndex = 5;
			this.listBox.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
			this.listBox.BorderStyle = BorderStyle.None;
			this.listBox.DrawMode = DrawMode.OwnerDrawVariable;
			this.listBox.FormattingEnabled = true;
			this.listBox.HorizontalScrollbar = true;
			this.listBox.IntegralHeight = false;
			this.listBox.ItemHeight = 12;
			this.listBox.Location = new Point(90, 347);
			this.listBox.Name = "listBox";
			this.listBox.Size = new Size(733, 205);
			this.listBox.TabIndex = 0;
			this.listBox.MouseMove += new MouseEventHandler(this.listBox_Move);
			this.listBox.Click += new EventHandler(this.listBox_Click);
			this.pictureBox1.Location = new Point(104, 231);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new Size(705, 60);
			this.pictureBox1.TabIndex = 20;
			this.pictureBox1.TabStop = false;
			this.AutoScaleDimensions = new SizeF(6f, 12f);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.AutoSize = true;
			this.BackColor = SystemColors.ControlLightLight;
			this.ClientSize = new Size(914, 552);
			base.Controls.Add(this.pictureBox4);
			base.Controls.Add(this.check_update_btn);
			base.Controls.Add(this.check_nocard_btn);
			base.Controls.Add(this.fix_qp_btn);
			base.Controls.Add(this.label3);
			base.Controls.Add(this.pictureBox2);
			base.Controls.Add(this.restart_btn);
			base.Controls.Add(this.progressBar);
			base.Controls.Add(this.fix_btn);
			base.Controls.Add(this.clean_btn);
			base.Controls.Add(this.check_btn);
			base.Controls.Add(this.label1);
			base.Controls.Add(this.pictureBox3);
			base.Controls.Add(this.listBox);
			base.Controls.Add(this.label5);
			base.Controls.Add(this.label4);
			base.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.Icon = (Icon)componentResourceManager.GetObject("$this.Icon");
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "HelperMainForm";
			base.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "中国国际贸易单一窗口助手";
			base.FormClosing += new FormClosingEventHandler(this.HelperMainForm_FormClosing);
			base.Load += new EventHandler(this.HelperMainForm_Load);
			this.contextMenuStrip1.ResumeLayout(false);
			((ISupportInitialize)this.pictureBox2).EndInit();
			((ISupportInitialize)this.pictureBox3).EndInit();
			((ISupportInitialize)this.pictureBox4).EndInit();
			((ISupportInitialize)this.pictureBox1).EndInit();
			base.ResumeLayout(false);
			base.PerformLayout();
		}
	}
}
