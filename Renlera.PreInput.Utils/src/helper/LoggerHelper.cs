/*
 * Appends timestamped lines of the form "time [LEVEL] TypeName - message" to logs\name.log under
 * the application's base directory, followed by the exception text when one is given.
 */
using System;
using System.IO;
using System.Text;

namespace Renlera.PreInput.Utils.helper
{
	/*-----------------------------------------------------------------------------
	*  日志工具类: 按名称写入程序目录下的 logs\名称.log
	*-----------------------------------------------------------------------------*/
	public class LoggerHelper
	{
		/// <summary>
		/// Static, so every logger in the process, whatever its file, writes under one lock and
		/// lines from different threads don't interleave.
		/// </summary>
		private static readonly object fileLock = new object();
		private readonly string typeName;
		private readonly string logFile;

		/// <param name="type">写日志的类</param>
		/// <param name="name">日志名称,即日志文件名</param>
		public LoggerHelper(Type type, string name)
		{
			typeName = type.Name;
			logFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs"), name + ".log");
		}

		public void WriteInfoLog(string msg)
		{
			Write("INFO", msg, null);
		}

		public void WriteErrLog(string msg, Exception ex)
		{
			Write("ERROR", msg, ex);
		}

		private void Write(string level, string msg, Exception ex)
		{
			string line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss,fff") + " [" + level + "] " + typeName + " - " + msg + Environment.NewLine;
			if (ex != null)
			{
				line += ex + Environment.NewLine;
			}
			lock (fileLock)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(logFile));
				// UTF8Encoding(false) writes no byte-order mark, so a new file starts without one.
				File.AppendAllText(logFile, line, new UTF8Encoding(false));
			}
		}
	}
}
