/*
 * Builds .NET values from the tokens LexTokenizer produces: objects become Dictionary<string,
 * object>, arrays object[], and numbers, strings, booleans and chars come through as the tokenizer
 * returns them. The token field holds one token of lookahead; getToken fills it only when empty
 * and each consuming step sets it back to null. Inside the parser the shared Lex.NULL stands for a
 * JSON null so that a C# null can mean end of input; it is turned into null before values are
 * stored or returned.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Renlera.PreInput.Utils.util
{
	/// <summary>
	/// JSON字符串解析工具
	/// </summary>
	public sealed class JsonParser
	{
		private readonly LexTokenizer lexTokenizer;
		private Object token = null;

		public JsonParser(String json)
		{
			lexTokenizer = new LexTokenizer(json);
		}

		private Object getToken()
		{
			return token == null ? token = lexTokenizer.getToken() : token;
		}

		private Exception newParseError()
		{
			throw new Exception("Json分析错误：" + lexTokenizer.getLineText());
		}

		/// <summary>
		/// 进行分析
		/// </summary>
		public object parse()
		{
			Object obj = this.parseValue();
			// A missing value, or any further value after the first, makes the input invalid.
			if (obj == null || parseValue() != null) throw newParseError();
			return obj == Lex.NULL ? null : obj;
		}

		private Object parseValue()
		{
			Object t = getToken();
			if (t == null) return null;

			if (t is Lex)
			{
				Lex lex = (Lex)t;
				if (lex.type == Lex.NULLCONST)
				{
					this.token = null;
					return Lex.NULL;
				}
				if (lex.type == Lex.CHAR)
				{
					char v = (char)lex.value;
					if (v == '[')
					{
						this.token = null;
						return this.parseArray();
					}
					if (v == '{')
					{
						this.token = null;
						return this.parseMap();
					}
				}
				throw newParseError();
			}
			this.token = null;
			return t;
		}

		/// <summary>
		/// 分析并返回一个数组
		/// </summary>
		/// <returns></returns>
		private Object[] parseArray()
		{
			List<Object> list = new List<Object>();

			for (Object t; ; )
			{
				t = this.getToken();
				if (t is Lex && ((Lex)t).type == Lex.CHAR)
				{
					char v = (char)((Lex)t).value;
					if (v == ']')
					{
						this.token = null;
						break;
					}
					// A comma is consumed only after at least one element, so a leading comma
					// reaches parseValue and fails.
					if (list.Count > 0 && v == ',')
					{
						this.token = null;
					}
				}
				Object obj = this.parseValue();
				if (obj == null) throw newParseError();
				list.Add(obj == Lex.NULL ? null : obj);
			}
			return list.ToArray();
		}

		/// <summary>
		/// 分析并返回一个Map对象
		/// </summary>
		/// <returns></returns>
		private IDictionary<String, Object> parseMap()
		{
			IDictionary<String, Object> r = new Dictionary<String, Object>();

			for (Object t; ; )
			{
				t = this.getToken();
				if (t is Lex && ((Lex)t).type == Lex.CHAR)
				{
					char v = (char)((Lex)t).value;
					if (v == '}')
					{
						this.token = null;
						break;
					}
					if (r.Count > 0 && v == ',')
					{
						this.token = null;
					}
				}
				t = this.getToken();
				String k;
				if (t is String)
				{
					// Keys may be quoted strings or bare identifiers, as in {a:1}.
					k = (String)t;
				}
				else if (t is Lex && ((Lex)t).type == Lex.ID)
				{
					k = (String)((Lex)t).value;
				}
				else throw newParseError();

				this.token = null;
				t = this.getToken();
				if (!(t is Lex) || ((Lex)t).type != Lex.CHAR || (char)((Lex)t).value != ':') throw newParseError();

				this.token = null;
				Object v2 = this.parseValue();
				if (v2 == null) throw newParseError();

				// Dictionary.Add throws ArgumentException on a repeated key, so duplicate keys
				// fail the parse.
				r.Add(k, v2 == Lex.NULL ? null : v2);
			}
			return r;
		}
	}
}
