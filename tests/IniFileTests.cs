/*
 * Writes keys into a new uniquely named ini file, rewriting IP once, then checks that reads return
 * the last value, a missing key gives empty text, and the file keeps sections and keys in
 * first-written order; the file is always deleted.
 */
using System;
using System.IO;
using TopicSpider;
using Xunit;

public class IniFileTests
{
	[Fact]
	public void WritesAndReadsBackSettings()
	{
		string name = Guid.NewGuid().ToString("N") + ".ini";
		try
		{
			IniFile ini = new IniFile(name);
			ini.WriteKeyValue("Database", "IP", "127.0.0.1");
			ini.WriteKeyValue("Spider", "Topic", "主题爬虫");
			ini.WriteKeyValue("Database", "User", "sa");
			ini.WriteKeyValue("Database", "IP", "localhost");
			Assert.Equal("localhost", ini.GetKeyValue("Database", "IP"));
			Assert.Equal("sa", ini.GetKeyValue("Database", "User"));
			Assert.Equal("主题爬虫", ini.GetKeyValue("Spider", "Topic"));
			Assert.Equal("", ini.GetKeyValue("Spider", "IP"));
			Assert.Equal("[Database]\nIP=localhost\nUser=sa\n[Spider]\nTopic=主题爬虫\n", File.ReadAllText(name));
		}
		finally
		{
			File.Delete(name);
		}
	}
}
