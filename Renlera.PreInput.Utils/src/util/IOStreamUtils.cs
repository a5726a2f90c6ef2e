/*
 * Copies whatever remains from the stream's current position into memory and returns it as a new
 * byte array, leaving the stream open.
 */
using System;
using System.IO;

namespace Renlera.PreInput.Utils.util
{
	public static class IOStreamUtils
	{
		/// <summary>
		/// 读取流中剩余的全部数据
		/// </summary>
		/// <param name="stream">要读取的流</param>
		/// <returns>读取到的字节</returns>
		public static byte[] ToBytes(Stream stream)
		{
			using (MemoryStream ms = new MemoryStream())
			{
				stream.CopyTo(ms);
				return ms.ToArray();
			}
		}
	}
}
