/*
 * Wraps the Win32 private-profile functions to read and write string keys in an INI file. Each
 * call goes straight to the file.
 */
using System.Runtime.InteropServices;
using System.Text;



namespace TopicSpider
{
	//--公共INI操作类
	
	//--INI文件处理类

	public class IniFile
	{
		[DllImport("Kernel32")]
		private static extern int GetPrivateProfileString(string lpAppName,string lpKeyName, string lpDefault,StringBuilder lpReturnedString, int nSize, string lpFileName);
		[DllImport("Kernel32")]
		private static extern bool WritePrivateProfileString(string lpAppName,string lpKeyName,string lpString,string lpFileName);
		/// <summary>
		/// The ".\" prefix makes the profile API use the current working directory instead of the
		/// Windows directory.
		/// </summary>
		private string m_IniFileName = null;

		//--构造函数
		public IniFile(string IniFileName)
		{m_IniFileName = "."+"\\"+IniFileName;}

		//--读INI文件
		public string GetKeyValue(string sectionName, string keyName)
		{
			StringBuilder temp = new StringBuilder(51000,51000);
			// An absent key returns the empty default, and values are cut at the size of 500.
			GetPrivateProfileString(sectionName,keyName,"",temp,500,m_IniFileName);
			return temp.ToString();	
		}

		//--写INI文件
		public void WriteKeyValue(string sectionName,string keyName,string keyValue)
		{WritePrivateProfileString(sectionName,keyName,keyValue,m_IniFileName);}
	}
}
