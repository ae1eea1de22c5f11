/*
 * Turns HTML source into a flat list of Tag objects, each holding an upper-cased tag name, its
 * attributes and the text up to the next tag. Parsing calls Parse at each step. Parse returns one
 * text character, or it runs ParseTag and returns '\0' as a tag signal when '<' is followed by a
 * letter, '!' or '/'. Comment, style and script blocks are skipped whole. Carriage returns,
 * newlines, tabs, spaces and "&nbsp;" are dropped, so "a b" is stored as "ab".
 */
using System;
using System.Text;
using System.Collections;


namespace TopicSpider
{
	//--ParseHTML解析器

	public class ParseHTML : Parse
	{
		//--获取标签
		protected string GetTagName()
		{
			// Upper-cased, with a leading '/' for closing tags, so "</p>" gives "/P". It is empty
			// after a skipped comment, style or script block.
			return m_tag;			//返回标签名（取决于Parse()如何处理）；
		}


		protected AttributeList GetTag()
		{
			// Each attribute is a Clone() copy placed in a new list named after the tag.
			AttributeList attrlist = new AttributeList();
			attrlist.Name = m_tag;
			
			foreach(Attribute attr in List)
			{
				attrlist.Add( (Attribute)attr.Clone() );
			}

			return attrlist;
		}


		//--解析标签
		protected void ParseTag()
		{
			//--初始化
			m_tag = "";
			Clear();

			//--跳过注释、样式及脚本
			if ( GetCurrentChar()=='!' && GetCurrentChar(1)=='-' &&GetCurrentChar(2)=='-') 
			{
				// The comment scan stops at "-->", and Advance(3) steps past it.
				for(; !Eof(); Advance())
					if(GetCurrentChar()=='-' && GetCurrentChar(1)=='-' && GetCurrentChar(2)=='>')
						break;
				Advance(3);
				ParseDelim = '\0';
				return;
			}
			// STYLE is matched without regard to case, and the scan stops at "/STYL". Advance(7)
			// then moves past "/STYLE>". The SCRIPT branch below works the same way, stopping at
			// "/SCRI" and stepping 8 past "/SCRIPT>".
			if (Char.ToUpper(GetCurrentChar())=='S' && Char.ToUpper(GetCurrentChar(1))=='T' && Char.ToUpper(GetCurrentChar(2))=='Y' && 
				Char.ToUpper(GetCurrentChar(3))=='L' && Char.ToUpper(GetCurrentChar(4))=='E'  ) 
			{
				for(; !Eof(); Advance())
					if(Char.ToUpper(GetCurrentChar())=='/' && Char.ToUpper(GetCurrentChar(1))=='S' && Char.ToUpper(GetCurrentChar(2))=='T' && 
						Char.ToUpper(GetCurrentChar(3))=='Y' && Char.ToUpper(GetCurrentChar(4))=='L'  )
						break;
				Advance(7);
				ParseDelim = '\0';
				return;
			}
			if (Char.ToUpper(GetCurrentChar())=='S' && Char.ToUpper(GetCurrentChar(1))=='C' && Char.ToUpper(GetCurrentChar(2))=='R' && 
				Char.ToUpper(GetCurrentChar(3))=='I' && Char.ToUpper(GetCurrentChar(4))=='P' && Char.ToUpper(GetCurrentChar(5))=='T'  ) 
			{
				for(; !Eof(); Advance())
					if(Char.ToUpper(GetCurrentChar())=='/' && Char.ToUpper(GetCurrentChar(1))=='S' && Char.ToUpper(GetCurrentChar(2))=='C' && 
						Char.ToUpper(GetCurrentChar(3))=='R' && Char.ToUpper(GetCurrentChar(4))=='I'  ) 
						break;
				Advance(8);
				ParseDelim = '\0';
				return;
			}
			
			//--解析标签部分
			for (; !Eof(); m_tag += Char.ToUpper(GetCurrentChar()), Advance())
				if ( IsWhiteSpace( GetCurrentChar() ) || GetCurrentChar() == '>' )
					break;
			// The name loop stops at whitespace or '>', so "<a href=x>" gives "A". Skipping
			// whitespace leaves the cursor on the first attribute or on '>'.
			EatWhiteSpace();

			//--解析属性部分
			while( GetCurrentChar()!='>' && !Eof() )
			{
				//--清空属性内容
				ParseName="";
				ParseValue="";
				ParseDelim = '\0';

				//--解析属性名
				ParseAttributeName();
				// An attribute with no value is still added before the loop ends at '>'.
				if(GetCurrentChar()=='>')
				{
					AddAttribute();
					break;
				}

				//--解析属性值
				ParseAttributeValue();
				AddAttribute();
			}
			// Consumes the closing '>'.
			Advance();
		}


		protected char Parse()
		{
			//--处理标签部分
			if( GetCurrentChar()=='<')
			{
				Advance();
				if( Char.ToUpper( GetCurrentChar() ) >= 'A' && Char.ToUpper( GetCurrentChar() ) <= 'Z' || GetCurrentChar() == '!' || GetCurrentChar() == '/')
				{
					ParseTag();
					return '\0';
				}
				else
					return AdvanceCurrentChar();
			}
			else
				return AdvanceCurrentChar();
		}


		public ArrayList Parsing()
		{
			//--声明对象
			ArrayList Tags=new ArrayList();
			StringBuilder FollowedTextBuilder=new StringBuilder();
			Tag tag = new Tag();
			
			//--解析网页源文件
			while(!Eof())
			{
				//--得到当前字符
				char currentChar = Parse();
			
				//--遇到标签
				if(currentChar == '\0')			
				{
					//--取得解析的内容
					if(FollowedTextBuilder.Length>0 || tag.TagName != "")
					{
						//--保存解析内容
						tag.FollowedText    = FollowedTextBuilder.ToString();
						// A Tag is kept only if it has a name or following text. Text before the
						// first tag goes into a nameless Tag.
						Tags.Add(tag);

						//--清空缓冲区
						FollowedTextBuilder = new StringBuilder();
					}
					//--处理下一个标签
					tag               = new Tag();
					tag.TagName       = GetTagName();			//标签名
					// ArrayList.Clone is shallow: the list is new, but it holds the same Attribute
					// objects.
					tag.TagAttributes = (ArrayList)List.Clone();			//属性列表
				}

				//--处理（网页中不为HTML标识的）其它字符
				else if( currentChar == '&' && GetCurrentChar()=='n' && GetCurrentChar(1)=='b' && 
						GetCurrentChar(2)=='s' && GetCurrentChar(3)=='p' && GetCurrentChar(4)==';')
					Advance(5);
				else if( "\r\n\t ".IndexOf(currentChar) == -1 )
					FollowedTextBuilder.Append(currentChar);
			}

			//--处理末尾的标签
			if(FollowedTextBuilder.Length>0 || tag.TagName != "")
			{
				// The loop stores a Tag only when the next one starts, so the last Tag is saved
				// here.
				tag.FollowedText    = FollowedTextBuilder.ToString();
				Tags.Add(tag);
			}
			return Tags;
		}
	}
}
