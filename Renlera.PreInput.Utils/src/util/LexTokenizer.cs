using System;
using System.IO;
using System.Text;

namespace Renlera.PreInput.Utils.util
{
	/// <summary>
	/// 词法分析器，注意：本词法分析器目前没有通过详细的测试，
	/// 对于解析非标准的一些写法可能无法解析，例如不标准转义等
	/// </summary>
	public class LexTokenizer
	{
		private readonly TextReader reader;
		private bool caseSensitive = true;
		private int lineNo = 1;
		private StringBuilder lineText = new StringBuilder();

		private int c = 0;
		private char strDelim = '"';
		private char strDelim2;
		private bool enableNewLineInString = false;

		/**
		 * getToken时，当前行遇到EOF总是返回null，自动换下一行读取；
		 * 
		 * 如果要在EOF时返回特别的符号，默认注释符号;
		 */
		public Object endToken = null;

		public LexTokenizer(TextReader reader)
		{
			this.reader = reader;
		}

		public LexTokenizer(String text)
		{
			this.reader = new StringReader(text);
		}

		public int read()
		{
			// While a character is held, read returns it again without advancing, so chained
			// checks such as read() == 'l' || c == 'L' test the same character.
			if (c == 0)
			{
				c = reader.Read();
				if (c >= 0) lineText.Append((char)c);
				// The newline is appended before the buffer is replaced, so lineText then starts
				// empty for the next line.
				if (c == '\n')
				{
					lineNo++;
					lineText = new StringBuilder();
				}
			}
			return c;
		}

		/**
		 * 已经读取的指定行
		 */
		public int getLineNo()
		{
			return lineNo;
		}

		/**
		 * 已经读取的指定行的文本
		 */
		public String getLineText()
		{
			return lineText.ToString();
		}

		private static bool charInSet(int c, String set)
		{
			int size = set.Length;
			for (int i = 0; i < size; )
			{
				// The set lists single characters and ranges such as "0-9a-fA-F"; a range takes
				// three characters, and a trailing "x-" runs from x up to 256.
				if (i < size - 1 && set[i + 1] == '-')
				{
					int s = set[i], e = (i + 2 >= size) ? 256 : set[i + 2];
					if (s <= c && c <= e) return true;
					i += 3;
				}
				else if (c == set[i++]) return true;
			}
			return false;
		}

		public static Boolean isIdentifierStart(char c)
		{
			return StrUtils.isJavaIdentifierStart(c);
		}

		public static Boolean isIdentifierPart(char c)
		{
			return StrUtils.isJavaIdentifierPart(c);
		}

		public String getWord(String set)
		{
			StringBuilder word = new StringBuilder();
			// Reading stops at end of input or at the first character outside the set, which stays
			// held as lookahead; a null set means identifier characters.
			while (read() > 0 && ((set != null && charInSet(c, set)) || set == null && isIdentifierPart((char)c)))
			{
				word.Append((char)c);
				c = 0;
			}

			return word.ToString();
		}

		public void setStringDelim(char d)
		{
			strDelim = d;
		}


		public void setStringDelim2(char d)
		{
			strDelim2 = d;
		}

		protected char readXChar(int max)
		{
			int b = 0;
			// Up to max hex digits are read; the first non-hex character ends the loop and stays
			// held, so "\x4g" gives 0x4 and leaves 'g'.
			for (int i = 0; i < max; i++)
			{
				read();
				if ('0' <= c && c <= '9')
				{
					b = (b << 4) | (c - '0');
					c = 0;
				}
				else if ('a' <= c && c <= 'f')
				{
					b = (b << 4) | (c - 'a' + 10);
					c = 0;
				}
				else if ('A' <= c && c <= 'F')
				{
					b = (b << 4) | (c - 'A' + 10);
					c = 0;
				}
				else break;
			}
			return (char)b;
		}

		public void setEnableNewLineInString(bool enableNewLineInString)
		{
			this.enableNewLineInString = enableNewLineInString;
		}

		protected String readString(char strDelim)
		{
			// The opening delimiter must be the held character; otherwise null is returned and
			// that character stays held.
			if (read() != strDelim) return null;
			c = 0;
			StringBuilder sb = new StringBuilder(512);

			while (true)
			{
				if (read() == strDelim)
				{ //字符串结束
					c = 0;
					break;
				}
				if (c == '\\')
				{ //读取转义字符
					c = 0;
					// Escapes other than those listed, such as \" or \\, keep the escaped
					// character itself.
					switch (read())
					{
						case 'x':
							{ //\x00 2位16进行转义
								c = 0;
								sb.Append(readXChar(2));
								continue;
							}
						case 'u':
							{ //\u0000 4位16进行转义
								c = 0;
								sb.Append(readXChar(4));
								continue;
							}
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
					}
				}
				else if (c == '\n' && !enableNewLineInString || c == -1)
				{ //enableNewLineInString是支持多行字符串的开关
					// An unterminated string stops at end of input, or at a newline when
					// multi-line strings are off, and returns what was read; the newline stays
					// held.
					break;
				}
				sb.Append((char)c); //把这个字符暂存下来
				c = 0; //已经读取这个字符
			}

			return sb.ToString();
		}

		public Object getToken()
		{
			while (read() != -1)
			{//读到字符
				if ('0' <= c && c <= '9')
				{//是数字，以数字开头
					if (c == '0')
					{
						c = 0;
						if (read() == 'x' || c == 'X')
						{
							c = 0;
							String w = getWord("0-9a-fA-F");
							if (read() == 'l' || c == 'L')
							{
								c = 0;
								return Int64.Parse(w, System.Globalization.NumberStyles.HexNumber);
							}
							// An 'l' or 'L' suffix above gives Int64 directly. Otherwise leading
							// zeros are dropped down to eight digits, and an eight-digit value
							// whose top digit is 8 or above is parsed as Int64 and cast to int, so
							// 0xFFFFFFFF gives -1.
							for (; w.Length > 8 && w[0] == '0'; w = w.Substring(1)) ;
							if (w.Length > 0 && w[0] >= '8')//如果最高位有符号，情况就不同了
							{
								return (int)Int64.Parse(w, System.Globalization.NumberStyles.HexNumber);
							}
							return Int32.Parse(w, System.Globalization.NumberStyles.HexNumber);
						}
					}

					// A leading '0' was consumed above, so "0" leaves an empty digit word that
					// becomes 0, "012" reads as 12 and "0.5" parses as ".5".
					String i = getWord("0-9");
					//可能是浮点数,或带修饰符结尾:l或L
					if (read() == '.')
					{
						c = 0;
						String f = getWord("0-9");
						if (read() == 'E' || c == 'e')
						{//科学计数法
							c = 0;
							Boolean ne;
							if ((ne = read() == '-') || c == '+') c = 0;
							// Example: "1.5e-3" is rebuilt as "1.5E-3" before double.Parse; a '+'
							// after E is consumed and left out.
							return double.Parse(i + '.' + f + 'E' + (ne ? "-" : "") + getWord("0-9"), System.Globalization.CultureInfo.InvariantCulture);
						}
						return double.Parse(i + '.' + f, System.Globalization.CultureInfo.InvariantCulture);
					}
					else if (read() == 'l' || c == 'L')
					{
						c = 0;
						return i.Length == 0 ? 0L : Int64.Parse(i);
					}
					else if (read() == 'E' || c == 'e')
					{//科学计数法
						c = 0;
						Boolean ne;
						if ((ne = read() == '-') || c == '+') c = 0;
						return double.Parse((i.Length == 0 ? "0" : i) + 'E' + (ne ? "-" : "") + getWord("0-9"), System.Globalization.CultureInfo.InvariantCulture);
					}
					else
					{
						// The digit word is never empty here because the first character is a
						// digit.
						// Integers beyond the Int32 range come back as Int64.
						long n = i.Length == 0 ? 0 : Int64.Parse(i);
						return n > Int32.MaxValue ? (Object)n : (int)n;
					}
				}
				else if (isIdentifierStart((char)c))
				{//是标识符，或一个关键字
					String id = getWord(null);
					if (!caseSensitive) id = id.ToLower();
					if (id.Equals("true")) return true;
					if (id.Equals("false")) return false;
					if (id.Equals("null")) return Lex.NULL;
					return new Lex(Lex.ID, id);
				}
				else if (c == strDelim || c == strDelim2)
				{//是字符串
					return readString((char)c);
				}
				else if (c == '\'')
				{//是字符
					c = 0;
					char f = (char)read();
					c = 0;//注意刷新状态，下面直接掉用read()，不是getString
					// Two quotes with nothing between them give '\0'; a char literal missing its
					// closing quote returns null.
					if (f == '\'') return '\0';
					read();
					if (f == '\\')
					{//转义字符
						char t = (char)c;
						c = 0;//注意刷新状态，下面直接掉用read()，不是getString
						read();
						switch (t)
						{
							case 'x':
								{ //\x00 2位16进行转义
									// The lookahead already holds the first hex digit; the closing
									// quote is read after the digits.
									f = readXChar(2);
									read();
									break;
								}
							case 'u':
								{ //\u0000 4位16进行转义
									f = readXChar(4);
									read();
									break;
								}
							case 'n': f = '\n'; break;
							case 'r': f = '\r'; break;
							case 't': f = '\t'; break;
							case '\'': f = '\''; break;
							case 'b': f = '\b'; break;
							default: break;
						}
					}
					if (c == '\'')
					{
						c = 0;
						return f;
					}
					return null;
				}
				int t1 = c;
				c = 0;
				// A '-' directly followed by a digit negates the number that follows, so -1.5
				// gives the double -1.5; otherwise '-' is returned as a CHAR token.
				if (t1 == '-' && '0' <= read() && c <= '9')
				{//负数
					Object n = getToken();
					return n is double ? -(double)n : n is long ? -(long)n : (Object)(-(int)n);
				}
				if (t1 == '/')
				{//可能是“//”或“/*”--注释
					read();
					if (c == '/')
					{//是//注释
						while ((c = 0) == 0 && read() != '\n' && c > 0) ;
						c = 0;
						continue;
					}
					else if (c == '*')
					{//是/*注释
						// A '*' that is not followed by '/' is kept, so "**/" ends the comment too.
						c = 0;
						while ((read() != '*' || ((c = 0) == 0 && read() != '/')) && c > 0 && (c == '*' || (c = 0) == 0)) ;
						c = 0;
						continue;
					}
				}
				if (t1 <= ' ')
				{
					continue;//是空格控制符，直接跳过
				}
				read();
				return new Lex(Lex.CHAR, (char)t1);
			}

			// At end of input endToken is returned once and then reset, so later calls return
			// null.
			Object eofToken = endToken;
			endToken = null;
			return eofToken;//EOF，返回结尾标志
		}
	}

	public sealed class Lex
	{
		public const int NULLCONST = 0;
		public static Lex NULL = new Lex(NULLCONST, null);
		public const int CHAR = 1, ID = 2;
		public readonly int type;
		public readonly Object value;

		public Lex(int type, Object value)
		{
			this.type = type;
			this.value = value;
		}

		public override String ToString()
		{
			if (type == NULLCONST) return "null";
			if (type == CHAR) return "'" + value + "'";
			if (type == ID) return "id(" + value + ")";
			return "???";
		}
	}
}
