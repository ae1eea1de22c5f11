/*
 * Data holders: Anchor pairs a link with its text, HtmlText pairs a tag name with text, and Tag is
 * the record that ParseHTML.Parsing returns for each tag.
 */
using System.Collections;

namespace TopicSpider
{
	#region struct Anchor
	public struct Anchor
	//--Anchor结构

	{
		public string AnchorUri;	//锚点URL；
		public string AnchorText;	//锚点文本；
	}
	#endregion

	#region struct HtmlText
	public struct HtmlText
	//--HtmlText结构

	{
		public string TagName;			//标签名；
		public string Text;				//标签内文本；
	}
	#endregion

	#region class Tag
	public class Tag
	//--HTML网页文档标签类。

	{
		#region 标签属性
		private string m_TagName = "";									//标签名；
		private string m_FollowedText = "";								//标签随后的文本；
		/// <summary>
		/// Defaults to an empty list. Parsing replaces it with a copy of the parser's attribute
		/// list.
		/// </summary>
		private ArrayList m_TagAttributes = new ArrayList();			//标签的属性列表

		public string TagName
		{
			get {return m_TagName;}
			set {m_TagName = value;}
		}
		public string FollowedText
		{
			get {return m_FollowedText;}
			set {m_FollowedText = value;}
		}
		public ArrayList TagAttributes
		{
			get {return m_TagAttributes;}
			set {m_TagAttributes = value;}
		}
		#endregion
	}
	#endregion
}
