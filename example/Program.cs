/*
 * Loads the vocabulary database named in TopicSpider.ini through GetVoc, parses the page file
 * given as the first argument, pairs each A tag's HREF with the text after the tag, and passes
 * both lists, with the page URL given as the second argument, to UrlProcess.AddTo. Exits with 1
 * when GetVoc reports a NoteMessage or AddTo returns false, else with 0.
 */
using System;
using System.Collections;
using System.IO;

namespace TopicSpider.Example
{
	//--示例：从TopicSpider.ini读取数据库设置，载入特征词库，解析网页中的锚点，交UrlProcess筛选存储。
	//--用法：mono Example.exe <网页文件> <网页URL>（在TopicSpider.ini所在目录运行）

	class Program
	{
		/// <summary>
		/// Static initializers run in textual order, so ini must stay above the fields that read
		/// from it.
		/// </summary>
		static IniFile ini = new IniFile("TopicSpider.ini");
		static string server = ini.GetKeyValue("Database", "Server");
		static string user = ini.GetKeyValue("Database", "User");
		static string pwd = ini.GetKeyValue("Database", "Password");

		//--连接字符串，格式同GetVoc
		static string Connection(string dbKey)
		{
			return "Server=" + server + "; database=" + ini.GetKeyValue("Database", dbKey) + "; uid=" + user + "; pwd=" + pwd;
		}

		static int Main(string[] args)
		{
			//--载入特征词库
			GetVoc voc = new GetVoc(server, ini.GetKeyValue("Database", "Vocabulary"), user, pwd);
			if (voc.NoteMessage != null)
			{
				Console.WriteLine(voc.NoteMessage);
				return 1;
			}

			//--解析网页，收集A标签的HREF及其后的文本
			ParseHTML parser = new ParseHTML();
			parser.Source = File.ReadAllText(args[0]);
			ArrayList texts = new ArrayList(), links = new ArrayList();
			foreach (Tag tag in parser.Parsing())
				foreach (Attribute attr in tag.TagAttributes)
					if (tag.TagName == "A" && attr.Name.ToUpper() == "HREF")
					{
						links.Add(attr.Value);
						// Each HREF adds one entry to both lists, so link i stays paired with text
						// i after joining; empty text gets a fixed placeholder.
						texts.Add(tag.FollowedText != "" ? tag.FollowedText : "其它类型锚文本...");
					}

			//--筛选并存储链接
			UrlProcess urls = new UrlProcess();
			urls.PageUrl = args[1];
			urls.DVVoc = voc.DVVoc;
			urls.AnchorTexts = string.Join("*", texts.ToArray());
			urls.AnchorLinks = string.Join("*", links.ToArray());
			bool stored = urls.AddTo(Connection("ResourcePool"), Connection("UrlPool"));
			Console.WriteLine("AddTo: " + stored + ", UrlNumbers: " + urls.UrlNumbers + ", NoteMessage: " + urls.NoteMessage);
			return stored ? 0 : 1;
		}
	}
}
