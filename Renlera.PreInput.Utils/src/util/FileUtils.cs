/*
 * Works out a file's name and extension from a path or URL, and opens the file with the program
 * Windows associates with that extension. LaunchFile falls back to GetFileType when no type is
 * given, asks WinUtils for the program path, then starts that program with the file as its single
 * quoted argument.
 */
using Renlera.PreInput.Utils.win;
using System;
using System.Diagnostics;

namespace Renlera.PreInput.Utils.util
{
	public static class FileUtils
	{
		/// <summary>
		/// 根据URL获取文件类型
		/// </summary>
		/// <param name="url">指定URL的文件</param>
		public static string GetFileType(string url)
		{
			if (url == null) return null;
			// The query is cut first, then everything up to the last '/' or '\', then a trailing
			// ".~gzip"; e.g. "a/b.pdf.~gzip?x=1" becomes "b.pdf" and gives "pdf". A name with no
			// dot gives null, and one ending in a dot gives an empty string.
			int p = url.IndexOf('?');
			if (p >= 0) url = url.Substring(0, p);

			p = url.LastIndexOf('/');
			if (p >= 0) url = url.Substring(p + 1);
			p = url.LastIndexOf('\\');
			if (p >= 0) url = url.Substring(p + 1);

			if (url.EndsWith(".~gzip")) url = url.Substring(0, url.Length - 6);
			p = url.LastIndexOf('.');
			return p < 0 ? null : url.Substring(p + 1);
		}

		/// <summary>
		/// 根据URL获取文件名
		/// </summary>
		/// <param name="url">指定URL的文件</param>
		public static string GetFileName(string url)
		{
			if (url == null) return null;
			int p = url.IndexOf('?');
			if (p >= 0) url = url.Substring(0, p);

			p = url.LastIndexOf('/');
			if (p >= 0) url = url.Substring(p + 1);
			p = url.LastIndexOf('\\');
			if (p >= 0) url = url.Substring(p + 1);

			if (url.EndsWith(".~gzip")) url = url.Substring(0, url.Length - 6);
			return url;
		}

		/// <summary>
		/// 用与文件类型(fileType)对应的程序打开指定url的文件
		/// </summary>
		/// <param name="url">指定的文件路径或URL</param>
		/// <param name="fileType">文件类型</param>
		/// <param name="op">打开的命令（相对与操作系统，交由操作系统执行）</param>
		public static void LaunchFile(string url, string fileType, string op)
		{
			if (url == null) throw new ArgumentNullException();
			if (fileType == null || fileType.Length == 0)
			{
				fileType = GetFileType(url);
				if (fileType == null) throw new Exception("不能确定" + url + "的文件类型");
			}

			string appPath = WinUtils.GetLaunchAppByFileType(fileType);

			if (appPath == null)
			{
				throw new Exception("未找到打开" + fileType + "文件类型的打开应用程序");
			}

			Process p = new Process();
			p.StartInfo.FileName = appPath;
			// Embedded double quotes are backslash-escaped so the whole url stays one argument.
			p.StartInfo.Arguments = "\"" + url.Replace("\"", "\\\"") + "\"";
			p.Start();
			// The started program runs on; only this handle to it is released.
			p.Dispose();
		}
	}
}
