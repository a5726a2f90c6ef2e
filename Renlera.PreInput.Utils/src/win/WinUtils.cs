/*
 * Reads and writes Windows registry entries: file-type associations under HKEY_CLASSES_ROOT, a
 * custom URL protocol handler, and the current user's Run list that starts programs at logon.
 * GetLaunchAppByFileType follows the extension's default value to its class key and pulls the
 * executable path out of that class's open command.
 */
using Microsoft.Win32;
using System;

namespace Renlera.PreInput.Utils.win
{
	public static class WinUtils
	{
		/// <summary>
		/// 从win的注册表中获取某项的值，rootKey,例如: Registry.ClassesRoot 或 Registry.LocalMachine
		/// </summary>
		/// <param name="rootKey"></param>
		/// <param name="subKey"></param>
		/// <param name="name"></param>
		/// <returns></returns>
		private static Object GetRegistryValue(RegistryKey rootKey, String subKey, String name)
		{
			// A missing subkey gives null instead of an exception; the key is opened read-only.
			using (RegistryKey key = rootKey.OpenSubKey(subKey))
			{
				return key == null ? null : key.GetValue(name);
			}
		}

		/// <summary>
		/// 注册应用程序的协议运行
		/// 例如运行 reg:/WeChat?msgType=PreInput&lsh=123:48231abdef23:0235
		/// </summary>
		/// <param name="protocol">协议名称，例如 reg</param>
		/// <param name="programPath">要运行的程序的路径</param>
		public static void RegisterAppLaunchProtocol(string protocol, string programPath)
		{
			using (RegistryKey regKey = Registry.ClassesRoot.CreateSubKey(protocol))
			{
				// The "URL Protocol" value marks the key as a protocol handler; the command's %1
				// is replaced by the full launched URL, passed as the first argument.
				regKey.SetValue("", "URL:" + protocol + " Protocol");
				regKey.SetValue("URL Protocol", "");

				using (RegistryKey openKey = regKey.CreateSubKey("shell\\open\\command"))
				{
					openKey.SetValue("", "\"" + programPath + "\" %1");
				}
			}
		}

		/// <summary>
		/// 获取系统中文件类型的指定注册表项的值
		/// </summary>
		/// <param name="fileType">文件类型，例如：rtf htm txt pdf 等</param>
		/// <param name="name">注册表的名字</param>
		/// <returns></returns>
		public static Object GetFileTypeRegValue(string fileType, string name)
		{
			if (fileType == null || fileType.Length == 0) return null;
			// "pdf" and ".pdf" both look up the same key; a name of "" reads the key's default
			// value.
			if (fileType[0] != '.') fileType = "." + fileType;
			RegistryKey key = Registry.ClassesRoot.OpenSubKey(fileType);
			try
			{
				return key == null ? null : key.GetValue(name);
			}
			finally
			{
				if (key != null) key.Dispose();
			}
		}

		/// <summary>
		/// 根据文件类型获取打开此类文件对应的应用程序
		/// </summary>
		/// <param name="fileType">文件类型，例如：rtf htm txt pdf 等</param>
		/// <returns></returns>
		public static string GetLaunchAppByFileType(string fileType)
		{
			string appName = (string)GetFileTypeRegValue(fileType, "");
			if (appName == null || appName.Length == 0) return null;

			string v = (string)GetRegistryValue(Registry.ClassesRoot, appName + "\\shell\\Open\\command", "");
			if (v == null || v.Length == 0) return null;

			int p;
			// A quoted command yields the text inside the first pair of quotes; an unquoted one is
			// cut at the first space, so "app.exe %1" gives app.exe.
			if (v[0] == '"')
			{
				p = v.IndexOf('"', 1);
				if (p < 0) return null;
				return v.Substring(1, p - 1);
			}
			p = v.IndexOf(' ');
			return p >= 0 ? v.Substring(0, p) : v;
		}

		/// <summary>
		/// 是否被设置成了运行win系统自动运行的程序
		/// </summary>
		/// <param name="regName">要判断的系统注册表运行程序名称</param>
		/// <returns></returns>
		public static bool IsRunOnWinStart(string regName)
		{
			object v = GetRegistryValue(Registry.CurrentUser, @"Software\Microsoft\Windows\CurrentVersion\Run", regName);
			return v != null;
		}

		/// <summary>
		/// 是否系统自动启动运行我
		/// </summary>
		/// <param name="start"></param>
		/// <param name="regName">在注册表中的名字</param>
		/// <param name="args">启动时的命令参数</param>
		public static void SetRunOnWinStart(string regName, bool start, String args)
		{
			using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true))
			{
				if (!start)
				{
					// RegistryKey.DeleteValue throws ArgumentException when no value of that name
					// exists.
					key.DeleteValue(regName);
				}
				else
				{
					String exePath = System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName;
					// The value is the running executable's path in quotes, followed by args when
					// given.
					key.SetValue(regName, "\"" + exePath + (args == null ? "\"" : "\" " + args));
				}
			}
		}
	}
}
