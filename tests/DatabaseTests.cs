/*
 * Runs GetVoc and UrlProcess against the SqlServer stub, started once on a free loopback port with
 * all databases in one new temp folder; each new database first runs TopicSpider.sql. Each test
 * uses its own database names, so no state is shared, and Query reads tables back as text for
 * comparison.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text;
using TopicSpider;
using TopicSpider.Stubs;
using Xunit;

public class DatabaseTests
{
	/// <summary>
	/// Port 0 lets Start pick a free port; SqlClient takes the port after a comma.
	/// </summary>
	static readonly string Server = "127.0.0.1," + SqlServer.Start(0, Folder(), Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "TopicSpider.sql"));

	static string Folder()
	{
		return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
	}

	static string Connection(string db)
	{
		return "Server=" + Server + "; database=" + db + "; uid=sa; pwd=x";
	}

	//--Runs sql with values bound to @p0, @p1, ...; returns the rows as "a|b\n" lines.
	static string Query(string db, string sql, params object[] values)
	{
		StringBuilder rows = new StringBuilder();
		using (SqlConnection cn = new SqlConnection(Connection(db)))
		{
			SqlCommand cmd = new SqlCommand(sql, cn);
			for (int i = 0; i < values.Length; i++)
				cmd.Parameters.AddWithValue("@p" + i, values[i]);
			cn.Open();
			using (SqlDataReader r = cmd.ExecuteReader())
				while (r.Read())
					for (int i = 0; i < r.FieldCount; i++)
						rows.Append(r[i]).Append(i + 1 < r.FieldCount ? "|" : "\n");
		}
		return rows.ToString();
	}

	static GetVoc Vocabulary(string db)
	{
		Query(db, "INSERT INTO Vocabulary VALUES (@p0, @p1, @p2)", "主题", 3, "IT");
		Query(db, "INSERT INTO Vocabulary VALUES (@p0, @p1, @p2)", "爬虫", 5, "IT");
		Query(db, "INSERT INTO Vocabulary VALUES (@p0, @p1, @p2)", "搜索", 9, "SE");
		return new GetVoc(Server, db, "sa", "x");
	}

	[Fact]
	public void GetVocLoadsTheVocabularyByWordDescending()
	{
		GetVoc voc = Vocabulary("voc1");
		Assert.Null(voc.NoteMessage);
		// The expected order is not the insertion order, so this checks how GetVoc's view is
		// sorted.
		Assert.Equal(new[] {"爬虫|5|IT", "搜索|9|SE", "主题|3|IT"},
			voc.DVVoc.Cast<DataRowView>().Select(r => r["Word"] + "|" + r["WordWeight"] + "|" + r["CategoryID"]));
	}

	[Fact]
	public void AddToStoresLinksByKindAndWeight()
	{
		UrlProcess urls = new UrlProcess();
		urls.DVVoc = Vocabulary("voc2").DVVoc;
		urls.AnchorTexts = "其它类型锚文本...*主题爬虫下载*搜索主题*爬虫*无关*爬虫*其它类型锚文本...";
		urls.AnchorLinks = "http://a.cn/index.htm*http://a.cn/s.zip*http://a.cn/p.htm*http://a.cn/q.htm*http://a.cn/r.htm*news/a.htm*http://a.cn/x.htm";
		Assert.True(urls.AddTo(Connection("res2"), Connection("url2")));
		Assert.Equal(7, urls.UrlNumbers);
		Assert.Equal("http://a.cn/index.htm|10\nhttp://a.cn/q.htm|5\n", Query("url2", "SELECT * FROM UrlPool"));
		// The numbers in these rows sum the matched words: s.zip has 主题 3 + 爬虫 5 = 8, and p.htm
		// has 搜索 9 + 主题 3 = 12.
		Assert.Equal("http://a.cn/s.zip|主题爬虫下载|主题爬虫下载|8|主题爬虫下载|IT|||zip\n" +
			"http://a.cn/p.htm|搜索主题|搜索主题|12|搜索主题|SE|IT||htm\n", Query("res2", "SELECT * FROM ResourcePool"));
	}

	[Fact]
	public void AFailingDatabaseIsReported()
	{
		// The stub puts database files in its folder, so a name inside the subfolder missing
		// cannot be opened and GetVoc reports the error.
		GetVoc voc = new GetVoc(Server, "missing/voc", "sa", "x");
		Assert.StartsWith("在读取特征词库时发生如下错误：", voc.NoteMessage);
		UrlProcess urls = new UrlProcess();
		urls.AnchorTexts = "爬虫";
		urls.AnchorLinks = "http://a.cn/q.htm";
		Assert.False(urls.AddTo(Connection("missing/res"), Connection("url3")));
		Assert.NotNull(urls.NoteMessage);

		//--A failure after both connections are open still returns them to the pool (of one here).
		DataTable words = new DataTable();
		words.Columns.Add("Word");
		words.Columns.Add("WordWeight");
		words.Rows.Add("爬虫", "5");
		urls.DVVoc = new DataView(words);
		urls.AnchorTexts = "爬虫*爬虫";
		urls.AnchorLinks = "http://a.cn/index.htm*http://a.cn/q.htm";
		// Max Pool Size=1 leaves one pooled connection per string, and Connect Timeout=2 makes the
		// Open calls below fail quickly if AddTo kept either one checked out.
		string[] pooled = {Connection("res3") + "; Max Pool Size=1; Connect Timeout=2", Connection("url3") + "; Max Pool Size=1; Connect Timeout=2"};
		Assert.False(urls.AddTo(pooled[0], pooled[1]));
		Assert.Contains("CategoryID", urls.NoteMessage);
		foreach (string cnString in pooled)
			using (SqlConnection cn = new SqlConnection(cnString))
				cn.Open();
	}
}
