/*
 * Keeps a cursor over the page text and, on top of the inherited attribute list, the name, value
 * and quote of the attribute being parsed. ParseAttributeName and ParseAttributeValue only append
 * to ParseName and ParseValue, and ParseDelim is set only for quoted values, so all three must be
 * reset before each attribute; AddAttribute then stores them as a new Attribute.
 */
namespace TopicSpider
{
	//--解析器基类：保存网页文本、当前位置及正在解析的属性

	public class Parse : AttributeList
	{
		private string m_source = "";		//网页源文本；
		private int m_idx = 0;				//当前位置；
		protected string m_tag = "";		//当前标签名；
		private string m_parseName = "";	//正在解析的属性名；
		private string m_parseValue = "";	//正在解析的属性值；
		private char m_parseDelim = '\0';	//属性值的引号；

		//--网页源文本，设置后从头开始解析
		public string Source
		{
			get {return m_source;}
			// A null page becomes empty text, so Eof and GetCurrentChar never see null.
			set {m_source = value ?? ""; m_idx = 0;}
		}
		public string ParseName
		{
			get {return m_parseName;}
			set {m_parseName = value;}
		}
		public string ParseValue
		{
			get {return m_parseValue;}
			set {m_parseValue = value;}
		}
		public char ParseDelim
		{
			get {return m_parseDelim;}
			set {m_parseDelim = value;}
		}

		//--是否已到（或越过）末尾
		public bool Eof()
		{
			return m_idx >= m_source.Length;
		}

		//--取当前字符或其后第peek个字符，越过末尾时为'\0'
		public char GetCurrentChar()
		{
			return GetCurrentChar(0);
		}
		public char GetCurrentChar(int peek)
		{
			int pos = m_idx + peek;
			return pos < m_source.Length ? m_source[pos] : '\0';
		}

		//--前进
		public void Advance()
		{
			m_idx++;
		}
		public void Advance(int count)
		{
			m_idx += count;
		}

		//--返回当前字符并前进；越过末尾时返回空格（Parsing会丢弃），而不是表示标签的'\0'
		public char AdvanceCurrentChar()
		{
			char ch = Eof() ? ' ' : GetCurrentChar();
			Advance();
			return ch;
		}

		public static bool IsWhiteSpace(char ch)
		{
			return "\t\n\r ".IndexOf(ch) != -1;
		}

		//--跳过空白
		public void EatWhiteSpace()
		{
			while (!Eof() && IsWhiteSpace(GetCurrentChar()))
				Advance();
		}

		//--解析属性名，到空白、'='或'>'为止
		public void ParseAttributeName()
		{
			EatWhiteSpace();
			for (; !Eof(); Advance())
			{
				char ch = GetCurrentChar();
				if (IsWhiteSpace(ch) || ch == '=' || ch == '>')
					break;
				ParseName += ch;
			}
			EatWhiteSpace();
		}

		//--解析'='后的属性值：引号内的值，或到空白、'>'为止的值
		public void ParseAttributeValue()
		{
			if (GetCurrentChar() == '=')
			{
				Advance();
				EatWhiteSpace();
				char ch = GetCurrentChar();
				if (ch == '\'' || ch == '"')
				{
					ParseDelim = ch;
					// Reads up to the matching quote; the Advance after the loop skips that quote,
					// or steps one past the end on a cut-off value, which Eof still counts as the
					// end. Example: ='a b' gives value a b and delim '.
					for (Advance(); !Eof() && GetCurrentChar() != ch; Advance())
						ParseValue += GetCurrentChar();
					Advance();
				}
				else
					for (; !Eof() && !IsWhiteSpace(GetCurrentChar()) && GetCurrentChar() != '>'; Advance())
						ParseValue += GetCurrentChar();
			}
			EatWhiteSpace();
		}

		//--将正在解析的属性加入列表
		public void AddAttribute()
		{
			Add(new Attribute(ParseName, ParseValue, ParseDelim));
		}
	}
}
