/*
 * Writes .NET values out as JavaScript source text and reads JSON text back through JsonParser.
 * encodeObject dispatches on the runtime type and recurses into dictionaries and sequences, with
 * toJsString quoting every string and any key that needs it. The output is a JavaScript literal
 * rather than strict JSON: dates become new Date(...) calls, identifier-like keys stay unquoted,
 * chars use single quotes and some characters become \x escapes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Renlera.PreInput.Utils.util
{
	public class JSON
	{

		public static void toJsString(StringBuilder sb, String text, char delim)
		{
			toJsString(sb, text, delim, null);
		}

		/// <summary>
		/// 输出符合规范的javascript字符串
		/// </summary>
		/// <param name="text">仅支持转义换行符和delim字符，由于Java默认是UTF-8编码，unicode不转义</param>
		public static void toJsString(StringBuilder sb, String text, char delim, String forceEncodeChars)
		{
			// A null string is written as the bare word null, without delimiters.
			if (text == null)
			{
				sb.Append("null");
				return;
			}
			sb.Append(delim);
			int size = text.Length;
			for (int i = 0; i < size; i++)
			{
				char c = text[i];
				// Only the chosen delimiter is escaped, so with '"' a single quote passes through
				// unchanged.
				if (c == delim)
				{
					sb.Append('\\');
				}
				else
				{
					switch (c)
					{
						case '\\': sb.Append('\\'); break;
						case '\t': sb.Append('\\'); c = 't'; break;
						case '\r': sb.Append('\\'); c = 'r'; break;
						case '\n': sb.Append('\\'); c = 'n'; break;
						default:
							if (forceEncodeChars != null && forceEncodeChars.IndexOf(c) >= 0)
							{
								if (c < 255)
								{
									int a = c >> 4, b = c & 15;
									sb.Append("\\x").Append((char)(a >= 10 ? (a - 10 + 'A') : (a + '0')))
									   .Append((char)(b >= 10 ? (b - 10 + 'A') : (b + '0')));
								}
								else
								{
									int a = (c >> 12) & 15;
									int b = (c >> 8) & 15;
									int h = (c >> 4) & 15;
									int l = c & 15;
									sb.Append("\\u").Append((char)(a >= 10 ? (a - 10 + 'A') : (a + '0')))
									   .Append((char)(b >= 10 ? (b - 10 + 'A') : (b + '0')))
									   .Append((char)(h >= 10 ? (h - 10 + 'A') : (h + '0')))
									   .Append((char)(l >= 10 ? (l - 10 + 'A') : (l + '0')));
								}
								continue;
							}
							break;
					}
				}
				sb.Append(c);
			}
			sb.Append(delim);
		}

		private static bool isAllZero(int[] a, int from)
		{
			// True when every element from index from to the end is zero; an empty range counts as
			// true.
			for (; from < a.Length; from++)
			{
				if (a[from] != 0) return false;
			}
			return true;
		}

		public static bool isValidID(String id)
		{
			// Only ASCII letters, '_' and '$' may start the id and digits may follow, so "a1" is
			// valid while "1a" and the empty string are not.
			int s = id == null ? 0 : id.Length;
			if (s == 0 || !StrUtils.isJavaIdentifierStart(id[0])) return false;
			for (int i = 1; i < s; i++)
			{
				if (!StrUtils.isJavaIdentifierPart(id[i])) return false;
			}
			return true;
		}

		public static void encodeObject(StringBuilder sb, Object v)
		{
			encodeObject(sb, v, false);
		}

		public static void encodeObject(StringBuilder sb, Object v, bool forceQuoteName)
		{
			// string implements IEnumerable, so it must be tested before the sequence branch or it
			// would be written as an array of characters.
			if (v is String) //String必须在前,来兼容不能继承了
			{
				toJsString(sb, (String)v, '"', "<>");
				return;
			}
			if (v is DateTime)
			{
				DateTime dt = (DateTime)v;
				sb.Append("new Date(")
					.Append(dt.Year).Append(',').Append(dt.Month - 1).Append(',').Append(dt.Day);

				// The time arguments are added only when some part of the time of day is non-zero,
				// so a midnight value gives just three arguments.
				if (dt.Hour > 0 || dt.Minute > 0 || dt.Second > 0 || dt.Millisecond > 0)
				{
					sb.Append(',').Append(dt.Hour).Append(',').Append(dt.Minute)
						.Append(',').Append(dt.Second).Append(',').Append(dt.Millisecond);
				}
				sb.Append(")");
				return;
			}

			if (v is IDictionary)
			{
				IDictionary m = (IDictionary)v;
				sb.Append('{');
				int i = 0;
				foreach (Object key in m.Keys)
				{
					if (i > 0) sb.Append(',');
					// Keys that are valid identifiers are written bare unless forceQuoteName is
					// set; quoted keys are escaped as strings are.
					if (!forceQuoteName && isValidID(key.ToString())) sb.Append(key).Append(':');
					else
					{
						toJsString(sb, key.ToString(), '"');
						sb.Append(':');
					}
					// forceQuoteName is passed to nested values, so inner maps quote their names too.
					encodeObject(sb, m[key], forceQuoteName);
					i++;
				}
				sb.Append('}');
				return;
			}
			if (v is IEnumerable && !(v is Array))
			{
				// Lists and other collections are written as arrays.
				ArrayList list = new ArrayList();
				foreach (Object o in (IEnumerable)v) list.Add(o);
				v = list.ToArray();
			}
			if (v is Array)
			{
				Array a = (Array)v;
				sb.Append('[');
				int l = a.Length;

				for (int i = 0; i < l; i++)
				{
					if (i > 0) sb.Append(',');
					encodeObject(sb, a.GetValue(i), forceQuoteName);
				}
				sb.Append(']');
				return;
			}
			if (v is char)
			{
				toJsString(sb, v.ToString(), '\'');
				return;
			}

			if (v is Exception)
			{
				sb.Append("new Error(");
				toJsString(sb, ((Exception)v).Message, '"');
				sb.Append(')');
				return;
			}

			if (v is Boolean)
			{
				// bool.ToString gives True or False, lowered here to the JavaScript literals.
				sb.Append(v.ToString().ToLower());
				return;
			}

			// Numbers and other types use ToString, in the invariant culture where they take one.
			sb.Append(v == null ? "null" : v is IFormattable ? ((IFormattable)v).ToString(null, System.Globalization.CultureInfo.InvariantCulture) : v.ToString());
			return;
		}

		public static String encode(Object v)
		{
			StringBuilder sb = new StringBuilder();
			JSON.encodeObject(sb, v);
			return sb.ToString();
		}

		/// <summary>
		/// 将JS中的Map对象解码为.net中的对应对象，例如：Hashtable
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="json"></param>
		/// <returns></returns>
		public static T decode<T>(String json)
		{
			// Parse errors throw from JsonParser; the cast fails when the parsed value is not a T,
			// while T = object accepts any result.
			return (T)new JsonParser(json).parse();
		}
	}
}
