/*
 * Sends HTTP requests built from a parameter dictionary and turns the response into text, decoded
 * JSON or raw bytes. Keys starting with "[file]:" switch the body to multipart/form-data, with the
 * value as a local file path to upload; otherwise parameters are URL-encoded as a form. Both
 * writers skip null values and serialize non-string values to JSON under a "__Json_." key prefix.
 * The Build methods run the same writers into memory, which HttpRequest uses to put GET parameters
 * in the query string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace Renlera.PreInput.Utils.util
{
	public static class HttpUtils
	{
		/**
		 * 以HTTP的方法提交请求和数据，返回HTTP响应因素
		 * 
		 * @param url HTTP的URL
		 * @param reqMethod HTTP方法，GET，POST等，为NULL则使用POST
		 * @param headers HTTP请求的头信息
		 * @param reqParams 请求的参数
		 * @param retType HTTP返回的数据类型：json，text(或string)，默认认为字节
		 * @return返回提交结果数据
		 */
		public static Object HttpRequest(string url, string reqMethod, IDictionary<string, string> headers,
		IDictionary<string, Object> reqParams, string retType)
		{
			// The verb defaults to POST. GET sends no body: its parameters go into the query.
			bool isGet = "GET".Equals(reqMethod, StringComparison.OrdinalIgnoreCase);
			// Example: a GET to "/q?x=1" with {a:"b c"} becomes "/q?x=1&a=b%20c"; '&' is used
			// because a query already exists, '?' otherwise.
			if (isGet && reqParams != null && reqParams.Count > 0)
			{
				url += (url.IndexOf('?') >= 0 ? "&" : "?") + Encoding.UTF8.GetString(BuildFormDataRequestBody(reqParams));
			}
			WebRequest webrequest = WebRequest.Create(url);
			webrequest.Method = reqMethod == null ? "POST" : reqMethod;
			if (headers != null)
			{
				foreach (String k in headers.Keys)
				{
					webrequest.Headers[k] = headers[k];
				}
			}
			
			// The boundary is built from the current tick count and goes both into the
			// Content-Type header and to the multipart writer, which must use the same string.
			String bound = "---------------------------" + DateTime.Now.Ticks;
			// ContentType is set before GetRequestStream, which starts the request.
			webrequest.ContentType = HasFileParameter(reqParams) ? "multipart/form-data; boundary=" + bound : "application/x-www-form-urlencoded;charset=utf-8";
			// For GET the body is written to Stream.Null and discarded, since GetRequestStream is
			// not called and the parameters already went into the URL.
			using (Stream os = isGet ? Stream.Null : webrequest.GetRequestStream())
			{
				if (HasFileParameter(reqParams))
				{
					WriteMultipartRequestBody(os, bound, reqParams);
				}
				else
				{
					WriteFormDataRequestBody(os, reqParams);
				}
			}
			

			// For an HTTP error status HttpWebRequest.GetResponse throws WebException rather than
			// returning, so the caller gets an exception instead of a body.
			using (WebResponse res = webrequest.GetResponse())
			using (Stream stream = res.GetResponseStream())
			{
				// A null or unknown retType falls to the default branch and returns the body as a
				// byte array.
				switch (retType)
				{
					case "text": case "string": case "json":
						using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
						{
							object returnData = sr.ReadToEnd();
							if ("json".Equals(retType))
							{
								// The text is parsed by JsonParser, so objects come back as
								// Dictionary<string, object> and arrays as object[].
								returnData = JSON.decode<Object>(((string)returnData));
							}
							return returnData;
						}
					default:
						return IOStreamUtils.ToBytes(stream);
				}
			}
		}

		/// <summary>
		/// 以POST的方法提交请求和数据，返回HTTP响应因素
		/// </summary>
		/// <param name="url">HTTP的URL</param>
		/// <param name="headers">HTTP请求的头信息</param>
		/// <param name="reqParams">请求的参数</param>
		/// <param name="retType">HTTP返回的数据类型：json，text(或string)，默认认为字节</param>
		/// <returns>返回提交结果数据</returns>
		public static Object HttpPost(string url,
		IDictionary<string, string> headers, IDictionary<string, Object> reqParams, string retType)
		{
			return HttpRequest(url, "POST", headers, reqParams, retType);
		}

		/// <summary>
		/// 向流中写入HTTP请求数据(Multipart)
		/// </summary>
		/// <param name="os">要写入的流</param>
		/// <param name="boundary">边界字符串</param>
		/// <param name="parameter">参数</param>
		public static void WriteMultipartRequestBody(Stream os, String boundary, IDictionary<string, Object> parameter)
		{
			// With no parameters nothing is written, not even the closing boundary.
			if (parameter == null || parameter.Count == 0) return;
			
			byte[] boundBytes = Encoding.UTF8.GetBytes(boundary);

			foreach (string key in parameter.Keys)
			{
				Object value = parameter[key];
				if (value == null) continue;
				// Example: key "[file]:doc" with value "dir/a.txt" becomes a part named doc with
				// filename a.txt whose content is the file's bytes.
				bool isFile = key.StartsWith("[file]:");
				string keyName = key;
				if (!isFile && !(value is String))
				{ //Object或数组
					keyName = "__Json_." + keyName;
					value = Newtonsoft.Json.JsonConvert.SerializeObject(value);
				}
				else if (isFile)
				{
					keyName = keyName.Substring(7);
				}
				os.WriteByte((byte)'-');
				os.WriteByte((byte)'-');
				WriteBytes(os, boundBytes);
				WriteBytes(os, NewLine);
				WriteBytes(os, MultipartBodyDisposition1);
				// Double quotes in the part name are backslash-escaped so they cannot end the
				// quoted name early.
				keyName = insertEscapeChar(keyName, "\"");
				WriteString(os, keyName);
				os.WriteByte((byte)'\"');
				if (isFile)
				{
					String filename = FileUtils.GetFileName((string)value);
					WriteBytes(os, MultipartBodyDisposition2);
					WriteString(os, filename);
					os.WriteByte((byte)'\"');
					WriteBytes(os, NewLine);
					WriteBytes(os, MultipartBodyDisposition3);
				}
				WriteBytes(os, NewLine);
				WriteBytes(os, NewLine);
				
				if (isFile)
				{
					// The value of a file parameter must be a string path to an existing file;
					// FileMode.Open throws if it is missing.
					using (FileStream fs = new FileStream((String)value, FileMode.Open))
					{
						InternalCopyTo(fs, os);
					}
				}
				else
				{
					WriteString(os, value.ToString());
				}
				WriteBytes(os, NewLine);
			}
			
			os.WriteByte((byte)'-');
			os.WriteByte((byte)'-');
			WriteBytes(os, boundBytes);
			os.WriteByte((byte)'-');
			os.WriteByte((byte)'-');
			WriteBytes(os, NewLine);
		}

		private static void InternalCopyTo(Stream from, Stream to, int bufferSize = 80 * 1024)
		{
			// Reads up to bufferSize bytes at a time (80 KB by default) until Read returns 0 at
			// end of stream.
			byte[] tmp = new byte[bufferSize];
			int i;
			while ((i = from.Read(tmp, 0, tmp.Length)) != 0)
			{
				to.Write(tmp, 0, i);
			}
		}

		/// <summary>
		/// 构建HTTP请求数据(Multipart)
		/// </summary>
		/// <param name="boundary">边界字符串</param>
		/// <param name="parameter">参数</param>
		public static byte[] BuildMultipartRequestBody(String boundary, IDictionary<string, Object> parameter)
		{
			using (MemoryStream os = new MemoryStream())
			{
				WriteMultipartRequestBody(os, boundary, parameter);
				return os.ToArray();
			}
		}

		/// <summary>
		/// 向流中写入HTTP请求数据(拼成字符串)
		/// </summary>
		/// <param name="os">要写入的流</param>
		/// <param name="parameter">参数</param>
		public static void WriteFormDataRequestBody(Stream os, IDictionary<string, Object> parameter)
		{
			if (parameter == null || parameter.Count == 0) return;

			//write form
			int count = 0;

			// count tracks pairs actually written, so a skipped null value never leaves a stray
			// '&'. Example: {a:"x y", b:null, c:[1,2]} writes "a=x%20y&__Json_.c=%5B1%2C2%5D".
			// Keys are written as they are; only values are URL-encoded.
			foreach (string key in parameter.Keys)
			{
				Object value = parameter[key];
				if (value == null) continue;
				string keyName = key;
				if (!(value is String))
				{ //Object或数组
					keyName = "__Json_." + keyName;
					value = Newtonsoft.Json.JsonConvert.SerializeObject(value);
				}
				if (count > 0) os.WriteByte((byte)'&');
				WriteString(os, keyName);
				os.WriteByte((byte)'=');
				WriteString(os, UrlEncode(value.ToString()));
				count++;
			}
		}

		/// <summary>
		/// 是否存在文件指示次体
		/// </summary>
		/// <param name="parameter">参数</param>
		public static Boolean HasFileParameter(IDictionary<string, Object> parameter)
		{
			if (parameter == null) return false;
			foreach (string key in parameter.Keys)
			{
				if (key.StartsWith("[file]:")) return true;
			}
			return false;
		}

		/// <summary>
		/// 以表单的提交方式构建HTTP请求数据
		/// </summary>
		/// <param name="parameter">参数</param>
		public static byte[] BuildFormDataRequestBody(IDictionary<string, Object> parameter)
		{
			using (MemoryStream os = new MemoryStream())
			{
				WriteFormDataRequestBody(os, parameter);
				return os.ToArray();
			}
		}

		private static void WriteBytes(Stream os, byte[] a)
		{
			if (a != null) os.Write(a, 0, a.Length);
		}

		private static void WriteString(Stream os, String s)
		{
			if (s != null)
			{
				byte[] a = Encoding.UTF8.GetBytes(s);
				os.Write(a, 0, a.Length);
			}
		}

		/// <summary>
		/// 用反斜杠字母\对给定的字符进行编码(主要用在JSON中转义)
		/// </summary>
		/// <param name="text">要进行编码的字符串</param>
		/// <param name="forChars">JSON中需要进行编码的字符，默认"</param>
		private static String insertEscapeChar(String text, String forChars)
		{
			// Each character found in forChars gets one backslash before it, so a"b becomes a\"b.
			if (text == null || forChars == null) return text;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (forChars.IndexOf(c) >= 0)
				{
					sb.Append('\\');
				}
				sb.Append(c);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 将指定字符串URL编码
		/// </summary>
		public static string UrlEncode(String text)
		{
			StringBuilder sb = new StringBuilder();
			// text must not be null. ASCII letters and digits pass through unchanged, as do '*',
			// '-', '.' and '_'; everything else, space included, is percent-encoded, so a space
			// becomes %20 rather than '+'.
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (!('a' <= c && c <= 'z' || 'A' <= c && c <= 'Z' || '0' <= c && c <= '9'))
				{
					// ASCII characters are written as a single %XX, while others give their UTF-8
					// bytes, so 'é' gives %C3%A9.
					if (c <= 127)
					{
						switch (c)
						{
							case '*':
							case '-':
							case '.':
							case '_':
								sb.Append(c);
								break;
							default:
								sb.Append('%');
								// The high four bits pick the first hex digit and the low four the
								// second: '&' is 0x26, giving %26.
								sb.Append(HexChars[(c >> 4) & 15]);
								sb.Append(HexChars[c & 15]);
								break;
						}
					}
					else
					{
						// A surrogate pair is encoded as one character, giving its true UTF-8
						// bytes.
						int n = char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]) ? 2 : 1;
						byte[] bb = Encoding.UTF8.GetBytes(text.ToCharArray(i, n));
						i += n - 1;
						for (int u = 0; u < bb.Length; u++)
						{
							sb.Append('%');
							sb.Append(HexChars[(bb[u] >> 4) & 15]);
							sb.Append(HexChars[bb[u] & 15]);
						}
					}
				}
				else
				{
					sb.Append(c);
				}
			}
			return sb.ToString();
		}

		private static readonly char[] HexChars = new char[]{ '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };

		/// <summary>
		/// Fixed fragments of each part's header, written around the part name and the file name.
		/// </summary>
		private static readonly byte[] MultipartBodyDisposition1 = Encoding.UTF8
	.GetBytes("Content-Disposition: form-data; name=\"");
		private static readonly byte[] MultipartBodyDisposition2 = Encoding.UTF8
	.GetBytes("; filename=\"");
		private static readonly byte[] MultipartBodyDisposition3 = Encoding.UTF8
	.GetBytes("Content-Type: application/octet-stream");
		/// <summary>
		/// CR LF, the line break used between multipart header lines and after each part.
		/// </summary>
		private static readonly byte[] NewLine = new byte[] { 13, 10 };
	}
}
