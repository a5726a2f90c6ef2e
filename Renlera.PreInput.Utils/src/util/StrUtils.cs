/*
 * Small conversions and character tests used by the JSON encoder and tokenizer; the identifier
 * tests accept only ASCII letters, digits, '_' and '$'.
 */
using System;
using System.Text;

namespace Renlera.PreInput.Utils.util
{
	/*-----------------------------------------------------------------------------
	*  普通工具类
	*-----------------------------------------------------------------------------*/
	public class StrUtils
	{

		/// <summary>
		/// 是否是java的标识符开头
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static Boolean isJavaIdentifierStart(int c)
		{
			return 'a' <= c && c <= 'z' || 'A' <= c && c <= 'Z' || c == '_' || c == '$';
		}

		/// <summary>
		/// 是否是java的标识符
		/// </summary>
		/// <param name="c"></param>
		/// <returns></returns>
		public static Boolean isJavaIdentifierPart(int c)
		{
			return 'a' <= c && c <= 'z' || 'A' <= c && c <= 'Z' || '0' <= c && c <= '9' || c == '_' || c == '$';
		}


		public static Boolean obj2bool(Object v, Boolean defaultValue)
		{
			if (v == null) return defaultValue;
			if (v is Boolean) return (Boolean)v;
			// Any string other than "true" in any letter case gives false, not the default.
			if (v is String) return ((String)v).ToLower().Equals("true");
			return defaultValue;
		}

		public static int obj2int(Object v, int defaultValue)
		{
			if (v is int) return (int)v;
			if (v is Int64) return (int)(Int64)v;
			// Int32.Parse throws FormatException on text that is not a number instead of returning
			// the default.
			if (v is String) return Int32.Parse((string)v);
			return defaultValue;
		}

		public static string newString(char c, int count)
		{
			StringBuilder sb = new StringBuilder();
			// A count of zero or less gives an empty string.
			for (; count > 0; count--) sb.Append(c);
			return sb.ToString();
		}
	}
}
