/*
 * Holds one tag attribute as parsed from the page. Clone's memberwise copy is fully independent,
 * since the fields are immutable strings and a char.
 */
using System;

namespace TopicSpider
{
	//--标签属性类

	public class Attribute : ICloneable
	{
		private string m_name = "";		//属性名；
		private string m_value = "";	//属性值；
		private char m_delim = '\0';	//属性值的引号，无引号时为'\0'；

		public Attribute(string name, string value, char delim)
		{
			m_name = name;
			m_value = value;
			m_delim = delim;
		}

		public string Name
		{
			get {return m_name;}
			set {m_name = value;}
		}
		public string Value
		{
			get {return m_value;}
			set {m_value = value;}
		}
		public char Delim
		{
			get {return m_delim;}
			set {m_delim = value;}
		}

		//--复制属性
		public object Clone()
		{
			return MemberwiseClone();
		}
	}
}
