/*
 * Scores a crawled page's links against a feature-word vocabulary and stores the useful ones in
 * two SQL Server databases, ResourcePool and UrlPool. It writes through the InsertResource and
 * InsertUrl procedures. Callers set AnchorTexts, AnchorLinks and DVVoc, then call AddTo with the
 * two connection strings. AddTo pairs the '*'-joined texts and links and queues index and default
 * pages. For the others, ValidateUrl returns matching categories, a file type and a summed keyword
 * weight, which route each link.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Collections;
using System.Windows.Forms;


namespace TopicSpider
{
	//--对爬来的网页中的链接进行分析判断，将有效链接存入urls数据库中

	public class UrlProcess
	{
		#region 成员属性
		private string pageUrl=null;//网页url。
		public string PageUrl
		{
			get{return this.pageUrl;}
			set{this.pageUrl=value;}
		}

		private string pageTitle=null;//网页标题。
		public string PageTitle
		{
			get{return this.pageTitle;}
			set{this.pageTitle=value;}
		}

		private string pageText=null;//网页文本。
		public string PageText
		{
			get{return this.pageText;}
			set{this.pageText=value;}
		}

		private string anchorTexts=null;//网页中所提取的锚文本集合。
		public string AnchorTexts
		{
			get{return this.anchorTexts;}
			set{this.anchorTexts=value;}
		}

		private string anchorLinks=null;//网页中所提取的锚链接集合。
		public string AnchorLinks
		{
			get{return this.anchorLinks;}
			set{this.anchorLinks=value;}
		}

		private string[] anchorTextList=null;//网页中所提取的锚文本列表。
		public string[] AnchorTextList
		{
			get{return this.anchorTextList;}
			set{this.anchorTextList=value;}
		}

		private string[] anchorLinkList=null;//网页中所提取的锚链接列表。
		public string[] AnchorLinkList
		{
			get{return this.anchorLinkList;}
			set{this.anchorLinkList=value;}
		}

		/// <summary>
		/// Rows must have Word, WordWeight and CategoryID columns. It must be set before AddTo,
		/// because ValidateUrl scans it once for each scored link.
		/// </summary>
		private DataView dvvoc;//特征词库。
		public DataView DVVoc
		{
			get{return this.dvvoc;}
			set{this.dvvoc=value;}
		}

		/// <summary>
		/// AddTo sets this to the number of text/link pairs, which is the length of the shorter
		/// split list.
		/// </summary>
		private int urlNumbers=0;//在网页中的链接数量。
		public int UrlNumbers
		{
			get{return this.urlNumbers;}
		}

		private string noteMessage=null;//操作提示信息。
		public string NoteMessage
		{
			get{return this.noteMessage;}
		}
		#endregion
 
		#region 成员方法
		//--无参构造函数UrlProcess()。
		public UrlProcess(){}
		
		//--私用方法ValidateUrl()，对网页中的链接进行筛选。
		private ArrayList ValidateUrl(string anchorText,string anchorLink)
		{
			// The result holds each distinct matching category, then the link type, then the total
			// weight, so it has at least two items. Example: text containing words of category 3
			// (weight 5) and category 7 (weight 4), linking to a .pdf, gives ["3","7","pdf","9"].
			int urlWeight = 0;//链接权重
			ArrayList resultArray = new ArrayList();//记录筛选后的链接。

			string category;
			int i;
			for(i=0;i<this.dvvoc.Count;i++)
			{
				// A substring match: each vocabulary word counts once however often it appears,
				// and it also counts inside a longer word.
				if(anchorText.IndexOf(this.dvvoc[i].Row["Word"].ToString()) != -1)
				{
					// A non-integer weight makes int.Parse throw, and AddTo's catch then ends the
					// whole run.
					urlWeight = urlWeight + int.Parse(this.dvvoc[i].Row["WordWeight"].ToString()); 
					
					category=this.dvvoc[i].Row["CategoryID"].ToString();
					if(resultArray != null && !resultArray.Contains(category))
						resultArray.Add(category);

					// Processes pending Windows Forms messages so the UI keeps responding during
					// long scans.
					Application.DoEvents();						
				}
			}

			string suffix=null; //得到链接的后缀。
			string anchorLinkType =null;//锚文本类型。
			// Uses the last three characters, lower-cased, without a leading dot (".rm" gives "rm").
			// Anything not listed, such as ".html" giving "tml", counts as "htm".
			suffix=anchorLink.Substring(anchorLink.Length-3,3).ToLower().TrimStart('.');
			if(suffix=="doc"|suffix=="ppt"|suffix=="xls"|suffix=="swf"|suffix=="rar"|suffix=="zip"|suffix=="exe"|suffix=="pdf"|suffix=="gsp"|suffix=="a5w"|
			suffix=="a6w"|suffix=="a7w"|suffix=="avi"|suffix=="rm"|suffix=="ram"|suffix=="asf"|suffix=="mp3"|suffix=="wmv"|suffix=="wma"|suffix=="jpg"|
			suffix=="gif"|suffix=="wmf"|suffix=="mid"|suffix=="mpg") 
				anchorLinkType = suffix;
			else
				anchorLinkType = "htm";
			
			resultArray.Add(anchorLinkType);	//将锚链接类型保存在结果集中
			resultArray.Add(urlWeight.ToString());	//将锚链接权重值保存在结果集中

			return resultArray;
		}
		
		//--公有方法AddTo()，对筛选后的链接进行后期处理。
		public bool AddTo(string strCnResource,string strCnUrl)
		{
			int i;
			
			//--创建数据库连接对象
			SqlConnection cnResource = new SqlConnection(strCnResource);	//连接ResourcePool数据库
			SqlConnection cnUrl = new SqlConnection(strCnUrl);				//连接UrlPool数据库
			SqlCommand cmdResource = new SqlCommand();
			SqlCommand cmdUrl = new SqlCommand();
			cmdResource.Connection = cnResource;
			cmdUrl.Connection = cnUrl;

			//--得到两个锚集合
			this.anchorTextList = this.anchorTexts.Split('*'); 
			// Texts and links are paired by position, so "A*B*C" with "u1*u2" gives two pairs.
			// Both strings must be non-null, since this runs before the try block.
			this.anchorLinkList = this.anchorLinks.Split('*');
			if (this.anchorTextList.Length < this.anchorLinkList.Length)
				i = this.anchorTextList.Length;
			else
				i = this.anchorLinkList.Length;
			this.urlNumbers = i; //返回网页链接数量。

			if (i == 0)
			{
				this.noteMessage = "在网页 " + this.pageUrl + " 中没有发现链接...";
				return false ;
			}

			//--创建关键字、资源类型、权重等变量
			try
			{
				ArrayList resultArray;
				string anchorText=null;//锚文本集合中的每一个锚文本
				string anchorLink=null;//锚链接集合中的每一个锚链接。
				string cateKey1 = null;//锚文本中所含特征词所在栏目之一。
				string cateKey2 = null;//锚文本中所含特征词所在栏目之二。
				string cateKey3 = null;//锚文本中所含特征词所在栏目之三。
				string anchorType = "htm";	//锚链接类型。
				string anchorWeight = null;	//锚链接权重值。

				//--打开数据库连接对象
				if (cnResource.State.ToString() == "Closed")
					cnResource.Open();	//打开ResourcePool数据库连接
				if (cnUrl.State.ToString() == "Closed")
					cnUrl.Open();		//打开UrlPool数据库连接

				//--爬取网页中的链接
				for(i=0;i<this.urlNumbers;i++)
				{
					resultArray = new ArrayList();
					anchorText = null;
					anchorLink = null;
					cateKey1 = null;
					cateKey2 = null;
					cateKey3 = null;
					anchorType ="htm";

					anchorText=anchorTextList[i];
					anchorLink=anchorLinkList[i];

					//--判断锚链接是否为一级目录后加的index等-----------begin		
					Uri uri ;
					int y;
					try //截获异常
					{
						// A relative or malformed link makes the Uri constructor throw, and that
						// pair is skipped.
						uri = new Uri(anchorLink);
						y=uri.Segments.Length;//取得该锚链接的子目录级数
						anchorType = uri.Segments[y-1].ToLower();
					}
					catch
					{
						continue;
					}					
					// These are exact file-name matches at any path depth. A URL ending in "news/"
					// matches none of them.
					bool isIndexPage = (anchorType == "index.htm") | (anchorType == "index.html") | (anchorType == "index.shtml") |
								(anchorType == "index.aspx") | (anchorType == "index.php") |(anchorType == "index.asp") |
								(anchorType == "index.jsp");
					 //用index进行判断
					bool isDefaultPage = (anchorType == "default.htm") | (anchorType == "default.html") | (anchorType == "default.shtml") |
								(anchorType == "default.aspx") | (anchorType == "default.php") |(anchorType == "default.asp") |
								(anchorType == "default.jsp");
					//如果是一级目录加index，做为10级Url存到UrlPool数据库中
					if(isIndexPage|isDefaultPage)
					{
						// Index and default pages go to UrlPool with the argument 10, whatever
						// their text. They still go through the scoring below and may be stored
						// again.
						cmdUrl.CommandText="exec InsertUrl @Url,10";
						cmdUrl.Parameters.Clear();
						cmdUrl.Parameters.AddWithValue("@Url", anchorLink);
						if (cnUrl.State.ToString()=="Closed")
							cnUrl.Open();
						cmdUrl.ExecuteNonQuery();
					}
					// A link whose text is exactly this marker is only checked as an index or
					// default page and is not scored.
					if(anchorTextList[i] != "其它类型锚文本...")
					{
						//判断锚链接是否为一级目录后加的index等-------------end

						//--对锚文本和锚链接进行进一步处理-----------begin
						resultArray = this.ValidateUrl(anchorText,anchorLink);	//对锚文本和锚链接进行进一步判断

						// Fewer than three items means no vocabulary word occurs in the text, so
						// the link is dropped.
						if (resultArray.Count < 3)
						{
							continue ;
						}
						else
						{		
							//--得到锚文本所在的目录
							if (resultArray.Count >= 3)	//判断特征词所在目录
								cateKey1 = resultArray[0].ToString();
							if (resultArray.Count >= 4)
								cateKey2 = resultArray[1].ToString();
							if (resultArray.Count >= 5)
								cateKey3 = resultArray[2].ToString();
							
							// Type and weight are read from the end, because the number of
							// categories before them varies; categories after the third are
							// ignored.
							anchorType = resultArray[resultArray.Count-2].ToString();	//锚链接类型
							anchorWeight = resultArray[resultArray.Count-1].ToString();	//获得锚链接权重值
						}
						//--对锚文本和锚链接进一步处理完成-----------end


						//--保存相应类型的锚链接到不同的数据库中去-----------begin
						//--保存有效资源
						
						//--如果该链接为一个具体资源，则将其存到ResourcePool数据库中去
						if (anchorType != "htm")
						{
							// The weight goes into the command text as a number. The link, text,
							// categories and type are parameters, and the anchor text fills three
							// of the procedure's arguments.
							cmdResource.CommandText = "exec InsertResource @Link,@Text,@Text," +
								int.Parse(anchorWeight) + ",@Text,@Cate1,@Cate2,@Cate3,@Type";
							cmdResource.Parameters.Clear();
							cmdResource.Parameters.AddWithValue("@Link", anchorLink);
							cmdResource.Parameters.AddWithValue("@Text", anchorText);
							cmdResource.Parameters.AddWithValue("@Cate1", cateKey1 ?? "");
							cmdResource.Parameters.AddWithValue("@Cate2", cateKey2 ?? "");
							cmdResource.Parameters.AddWithValue("@Cate3", cateKey3 ?? "");
							cmdResource.Parameters.AddWithValue("@Type", anchorType);
							
							if (cnResource.State.ToString()=="Closed")
								cnResource.Open();
							cmdResource.ExecuteNonQuery();
						}

						//--如果该链接为一个htm且权重等于或高于9时则将其存储到ResourcePool数据库中去
						if(anchorType == "htm" && int.Parse(anchorWeight)>=9)
						{
							// An ordinary page weighing 9 or more is stored as a resource and is
							// not queued for crawling.
							cmdResource.CommandText = "exec InsertResource @Link,@Text,@Text," +
								int.Parse(anchorWeight) + ",@Text,@Cate1,@Cate2,@Cate3,@Type";
							cmdResource.Parameters.Clear();
							cmdResource.Parameters.AddWithValue("@Link", anchorLink);
							cmdResource.Parameters.AddWithValue("@Text", anchorText);
							cmdResource.Parameters.AddWithValue("@Cate1", cateKey1 ?? "");
							cmdResource.Parameters.AddWithValue("@Cate2", cateKey2 ?? "");
							cmdResource.Parameters.AddWithValue("@Cate3", cateKey3 ?? "");
							cmdResource.Parameters.AddWithValue("@Type", anchorType);

							if (cnResource.State.ToString()=="Closed")
								cnResource.Open();
							cmdResource.ExecuteNonQuery();
						}

						//--如果该链接为一个htm且权重小于9同时大于3时则将其存储到UrlPool数据库中去
						if(anchorType=="htm" && int.Parse(anchorWeight)<9 && int.Parse(anchorWeight)>3)
						{
							// Pages weighing 4 to 8 go to UrlPool with the argument 5. A weight of
							// 3 or less stores nothing; for example, text matching one word of
							// weight 3.
							cmdUrl.CommandText="exec InsertUrl @Url,5";
							cmdUrl.Parameters.Clear();
							cmdUrl.Parameters.AddWithValue("@Url", anchorLink);
							if (cnUrl.State.ToString()=="Closed")
								cnUrl.Open();
							cmdUrl.ExecuteNonQuery();
						}
					}
				}
				cnResource.Close();
				cnUrl.Close();
				return true;
			}
			catch(Exception e)
			{
				// Any exception stops the remaining links. Rows that earlier commands inserted are
				// not undone here.
				this.noteMessage=e.Message;
				
				cnResource.Close();
				cnUrl.Close();
				return false;
			}
		}
		#endregion
	}
}
