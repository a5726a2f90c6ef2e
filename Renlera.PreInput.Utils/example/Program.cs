/*
 * Runs one pass through the utility library: a JSON round trip, a post of a form field and a file,
 * the file-name helpers, then registry entries for a launch protocol, a file type and a
 * run-at-start value. The post goes to the URL given as the first argument. Without one, it goes
 * to a local echo server that StartEchoServer starts on a background thread and whose address it
 * returns. Each step prints its result to the console.
 */
using Microsoft.Win32;
using Renlera.PreInput.Utils.helper;
using Renlera.PreInput.Utils.util;
using Renlera.PreInput.Utils.win;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace Renlera.PreInput.Utils.Example
{
	/*-----------------------------------------------------------------------------
	*  工具库示例: mono Example.exe [URL]
	*  不给URL时, 在127.0.0.1上启动一个回显服务接收提交.
	*-----------------------------------------------------------------------------*/
	public static class Program
	{
		public static void Main(string[] args)
		{
			LoggerHelper logger = new LoggerHelper(typeof(Program), "Example");
			string url = args.Length > 0 ? args[0] : StartEchoServer();

			// JSON
			Dictionary<string, object> map = new Dictionary<string, object>();
			map.Add("name", "单一窗口 \"助手\"");
			map.Add("ports", new object[] { 61231, 8080 });
			string json = JSON.encode(map);
			Console.WriteLine("JSON.encode: " + json);
			IDictionary<string, object> back = JSON.decode<IDictionary<string, object>>(json);
			// The cast expects the decoded array back as object[]; any other type throws
			// InvalidCastException.
			Console.WriteLine("JSON.decode: name=" + back["name"] + ", ports=" + ((object[])back["ports"]).Length);

			// HttpUtils: 表单字段和文件
			string file = Path.Combine(Path.GetTempPath(), "example-upload.txt");
			File.WriteAllText(file, "上传的文件内容");
			Dictionary<string, object> form = new Dictionary<string, object>();
			form.Add("memo", "备注");
			form.Add("[file]:upload", file);
			Console.WriteLine("HttpPost " + url + " ->");
			Console.WriteLine(HttpUtils.HttpPost(url, null, form, "text"));
			logger.WriteInfoLog("posted to " + url);

			// FileUtils
			Console.WriteLine("FileUtils: type=" + FileUtils.GetFileType(url) + ", name=" + FileUtils.GetFileName(url));

			// WinUtils: 在注册表中登记协议和文件类型, 开机启动
			string app = AppDomain.CurrentDomain.BaseDirectory + "Example.exe";
			WinUtils.RegisterAppLaunchProtocol("renlera-example", app);
			using (RegistryKey key = Registry.ClassesRoot.CreateSubKey(".rexample"))
			{
				// An empty value name writes the key's default value, which is how an extension
				// names the ProgID that opens it.
				key.SetValue("", "renlera-example");
			}
			Console.WriteLine("WinUtils: .rexample opens with " + WinUtils.GetLaunchAppByFileType("rexample"));
			// CreateSubKey opens the Run key, or creates it when absent, so it exists before
			// SetRunOnWinStart; the handle is closed at once.
			Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").Close();
			WinUtils.SetRunOnWinStart("RenleraExample", true, "-autoRun");
			Console.WriteLine("WinUtils: run on start = " + WinUtils.IsRunOnWinStart("RenleraExample"));
			WinUtils.SetRunOnWinStart("RenleraExample", false, null);
			Console.WriteLine("WinUtils: run on start = " + WinUtils.IsRunOnWinStart("RenleraExample"));
		}

		/// <summary>
		/// 回显服务: 把收到的请求头Content-Type和请求体原样返回
		/// </summary>
		private static string StartEchoServer()
		{
			// Port 0 lets the system pick a free loopback port; the probe is stopped to release it
			// so HttpListener can take the same port.
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			string prefix = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			listener.Start();
			Thread thread = new Thread(() =>
			{
				while (true)
				{
					HttpListenerContext ctx = listener.GetContext();
					using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
					{
						// Each request is answered with its Content-Type line, a blank line and
						// the body read as UTF-8, one request at a time.
						byte[] reply = Encoding.UTF8.GetBytes("Content-Type: " + ctx.Request.ContentType + "\r\n\r\n" + reader.ReadToEnd());
						ctx.Response.OutputStream.Write(reply, 0, reply.Length);
					}
					ctx.Response.Close();
				}
			});
			// A background thread does not keep the process alive, so the endless loop ends when
			// Main returns.
			thread.IsBackground = true;
			thread.Start();
			return prefix + "echo/upload.do?from=example";
		}
	}
}
