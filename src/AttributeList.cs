/*
 * Groups a tag's Attribute objects under the tag's name; List returns the live ArrayList, so
 * callers can edit it without Add or Clear.
 */
using System.Collections;

namespace TopicSpider
{
	//--标签属性列表类

	public class AttributeList
	{
		private string m_name = "";						//标签名；
		private ArrayList m_list = new ArrayList();		//属性（Attribute）列表；

		public string Name
		{
			get {return m_name;}
			set {m_name = value;}
		}
		public ArrayList List
		{
			get {return m_list;}
		}

		//--添加属性
		public void Add(Attribute a)
		{
			m_list.Add(a);
		}

		//--清空属性
		public void Clear()
		{
			m_list.Clear();
		}
	}
}
