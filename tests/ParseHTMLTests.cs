/*
 * Checks ParseHTML.Parsing on short pages: tag names come back upper-case with closing tags as /A,
 * comments and style and script blocks give no tags, &nbsp; drops out of the following text, and
 * each attribute keeps its quote.
 */
using System.Collections;
using TopicSpider;
using Xunit;

public class ParseHTMLTests
{
	static ArrayList Parse(string page)
	{
		ParseHTML parser = new ParseHTML();
		parser.Source = page;
		return parser.Parsing();
	}

	[Fact]
	public void ParsesTagsAttributesAndText()
	{
		ArrayList tags = Parse("<html><!-- 注释 <b> --><STYLE>b{color:red}</style>\r\n" +
			"<a href=\"http://x.cn/a.htm\" target=_blank>主题&nbsp;爬虫</a><script>var s='<i>';</script><p class='c'>完</p>");
		string[] names = {"HTML", "A", "/A", "P", "/P"};
		string[] texts = {"", "主题爬虫", "", "完", ""};
		Assert.Equal(names.Length, tags.Count);
		for (int i = 0; i < names.Length; i++)
		{
			Assert.Equal(names[i], ((Tag)tags[i]).TagName);
			Assert.Equal(texts[i], ((Tag)tags[i]).FollowedText);
		}
		ArrayList attrs = ((Tag)tags[1]).TagAttributes;
		Assert.Equal(2, attrs.Count);
		Attribute href = (Attribute)attrs[0], target = (Attribute)attrs[1];
		Assert.Equal(new object[] {"href", "http://x.cn/a.htm", '"'}, new object[] {href.Name, href.Value, href.Delim});
		Assert.Equal(new object[] {"target", "_blank", '\0'}, new object[] {target.Name, target.Value, target.Delim});
		Assert.Equal("'", ((Attribute)((Tag)tags[3]).TagAttributes[0]).Delim.ToString());
	}

	/// <summary>
	/// A tag cut off inside its attributes still counts as the second tag, a lone trailing '&lt;'
	/// adds none, and an unclosed comment swallows the rest, all without an exception.
	/// </summary>
	[Theory]
	[InlineData("<p>文本<a href=\"http://x.cn/a", 2)]
	[InlineData("<p>文本<a href=x", 2)]
	[InlineData("<p>文本</p><", 2)]
	[InlineData("<p>文本<!-- 注释", 1)]
	public void PageCutOffEndsTheParse(string page, int count)
	{
		ArrayList tags = Parse(page);
		Assert.Equal(count, tags.Count);
		Assert.Equal("P", ((Tag)tags[0]).TagName);
		Assert.Equal("文本", ((Tag)tags[0]).FollowedText);
	}
}
