/*
 * Loads the feature-word vocabulary from a SQL Server table named Vocabulary into a DataView of
 * word, weight and category rows, sorted by word in descending order. All loading happens in the
 * four-argument constructor, which opens the connection, fills a DataSet, wraps the table in the
 * view and closes the connection. A SqlException is caught and its text is kept in NoteMessage.
 */
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;


namespace TopicSpider
{
	//--通过数据库用户名、密码及IP连接数据库，得到特征词库的静态生词表。
 
	public class GetVoc
	{
		#region 成员属性
		private string dbIp=""; //数据库IP地址。
		public string IP
		{
			get{return this.dbIp;}
			set{this.dbIp=value;}
		}

		private string dbName=null; //数据库名称。
		public string DBName
		{
			get{return this.dbName;}
			set{this.dbName=value;}
		}

		private string userName=null; //数据库用户名。
		public string UserName
		{
			get{return this.userName;}
			set{this.userName=value;}
		}

		private string userPwd=null; //数据库用户密码。
		public string UserPwd
		{
			get{return this.userPwd;}
			set{this.userPwd=value;}
		}

		/// <summary>
		/// Starts as an empty view, so DVVoc is not null when loading fails. An empty view makes
		/// the keyword loop in UrlProcess.ValidateUrl run zero times.
		/// </summary>
		private DataView dvVoc=new DataView();//提取特征词后得到静态生词表。
		public DataView DVVoc
		{
			get{return this.dvVoc;}
		}

		private string noteMessage=null; //提取操作后提示信息。
		public string NoteMessage
		{
			get{return this.noteMessage;}
		}
		#endregion
 
		#region 成员方法
		//--无参构造函数GetVoc()。
		public GetVoc(){}
		
		//--含参构造函数GetVoc()。
		public GetVoc(string Ip,string dbName,string userName,string userPwd)
		{
			SqlConnection myConn = new SqlConnection("Server="+Ip+"; database="+dbName+"; uid="+userName+"; pwd="+userPwd);
			try
			{
				DataSet myDS=new DataSet();
				SqlDataAdapter myDA = new SqlDataAdapter();
				myConn.Open();
				myDA.SelectCommand= new SqlCommand("Select word,wordWeight,CategoryID from Vocabulary order by Word desc",myConn);
				myDA.Fill(myDS,"Vocabulary");
				this.dvVoc = new DataView(myDS.Tables["Vocabulary"]);
				// DataTable column lookup ignores case, so "Word" finds the selected "word"
				// column. UrlProcess relies on the same rule.
				this.dvVoc.Sort="Word desc";
				myConn.Close();
				myConn.Dispose();
			}
			catch(SqlException e)
			{
				Debug.Write(e.Message);
				this.noteMessage= "在读取特征词库时发生如下错误：" + e.Message;
				myConn.Dispose();
			}
		}
		#endregion
	}
}
