// Stand-in for Microsoft SQL Server: speaks as much of TDS 7.4 as System.Data.SqlClient needs for
// TopicSpider's calls, and keeps each database in an SQLite file (Mono.Data.Sqlite) in a folder.
// Stored procedures are emulated: CREATE PROCEDURE keeps the body, EXEC runs it in SQLite.
// Usage: mono SqlServer.exe <port> <folder> [script.sql ...]   (scripts run in each new database)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace TopicSpider.Stubs
{
	public class SqlServer
	{
		static readonly byte[] Collation = {0x09, 0x04, 0xD0, 0x00, 0x34};
		const RegexOptions Options = RegexOptions.Singleline | RegexOptions.IgnoreCase;
		readonly string folder;
		readonly string[] scripts;
		readonly Stream stream;
		SqliteConnection db;

		SqlServer(string folder, string[] scripts, Stream stream)
		{
			this.folder = folder;
			this.scripts = scripts;
			this.stream = stream;
		}

		public static void Main(string[] args)
		{
			string[] scripts = new string[args.Length - 2];
			Array.Copy(args, 2, scripts, 0, scripts.Length);
			Console.WriteLine("listening on 127.0.0.1:" + Start(int.Parse(args[0]), args[1], scripts));
			Thread.Sleep(Timeout.Infinite);
		}

		//--在127.0.0.1的端口上监听（0为任一空闲端口），返回所用端口
		public static int Start(int port, string folder, params string[] scripts)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, port);
			listener.Start();
			new Thread(() => {
				while (true)
				{
					Stream client = listener.AcceptTcpClient().GetStream();
					new Thread(new SqlServer(folder, scripts, client).Serve) {IsBackground = true}.Start();
				}
			}) {IsBackground = true}.Start();
			return ((IPEndPoint)listener.LocalEndpoint).Port;
		}

		//--逐条应答客户端消息，出错时以ERROR标记应答
		void Serve()
		{
			int type;
			byte[] m;
			try
			{
				while ((m = Read(out type)) != null)
				{
					MemoryStream o = new MemoryStream();
					BinaryWriter w = new BinaryWriter(o);
					try
					{
						// The reply always says encryption is not supported, so the login travels
						// in clear text, whereas SQL Server by default encrypts at least the
						// login.
						if (type == 0x12)		//PRELOGIN：VERSION及ENCRYPTION=2（不支持加密）
							w.Write(new byte[] {0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 12, 0, 0, 0, 0, 0, 2});
						else if (type == 0x10)
							Login(m, w);
						else if (type == 1)
							Run(Encoding.Unicode.GetString(m, BitConverter.ToInt32(m, 0), m.Length - BitConverter.ToInt32(m, 0)), new Dictionary<string, object>(), w);
						else if (type == 3)
							Rpc(m, w);
					}
					catch (Exception e)
					{
						o.SetLength(0);
						Error(w, e.Message);
					}
					Send(o.ToArray());
				}
			}
			catch (IOException)		//客户端断开
			{
			}
			stream.Dispose();
			if (db != null)
				db.Dispose();
		}

		//--读一条消息（可由多个包组成），连接关闭时返回null
		byte[] Read(out int type)
		{
			MemoryStream m = new MemoryStream();
			byte[] h = new byte[8], body;
			type = 0;
			do
			{
				if (!Fill(h) || !Fill(body = new byte[(h[2] << 8 | h[3]) - 8]))
					return null;
				type = h[0];
				m.Write(body, 0, body.Length);
			} while ((h[1] & 1) == 0);
			return m.ToArray();
		}

		bool Fill(byte[] b)
		{
			for (int n = 0, r; n < b.Length; n += r)
				if ((r = stream.Read(b, n, b.Length - n)) <= 0)
					return false;
			return true;
		}

		//--以表格结果包（类型4）发送，每包至多4096字节
		void Send(byte[] data)
		{
			for (int pos = 0, id = 1; ; pos += 4088, id++)
			{
				int n = Math.Min(4088, data.Length - pos);
				byte[] p = new byte[n + 8];
				p[0] = 4;
				p[1] = (byte)(pos + n == data.Length ? 1 : 0);
				p[2] = (byte)((n + 8) >> 8);
				p[3] = (byte)(n + 8);
				p[6] = (byte)id;
				Array.Copy(data, pos, p, 8, n);
				stream.Write(p, 0, p.Length);
				if (p[1] == 1)
					return;
			}
		}

		//--LOGIN7：打开（或新建并运行脚本）登录所指的数据库
		void Login(byte[] m, BinaryWriter w)
		{
			// Any user and password are accepted, and a database that does not exist is created
			// and filled by the scripts, whereas SQL Server checks the login and refuses a missing
			// database.
			string name = Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, 68), BitConverter.ToUInt16(m, 70) * 2);
			string path = Path.Combine(folder, name);
			bool create = !File.Exists(path);
			db = new SqliteConnection("Data Source=" + path);
			db.Open();
			if (create)
				foreach (string script in scripts)
					foreach (string batch in Regex.Split(File.ReadAllText(script), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
						if (batch.Trim() != "")
							Run(batch, new Dictionary<string, object>(), new BinaryWriter(Stream.Null));
			w.Write(new byte[] {0xE3, 8, 0, 7, 5});		//ENVCHANGE：排序规则
			w.Write(Collation);
			w.Write((byte)0);
			string prog = "SqlServer stand-in";
			w.Write((byte)0xAD);							//LOGINACK
			w.Write((ushort)(10 + prog.Length * 2));
			w.Write(new byte[] {1, 0x74, 0, 0, 4});
			BVarChar(w, prog);
			w.Write(new byte[] {12, 0, 0, 0});
			Done(w, 0, 0);
		}

		//--RPC：sp_executesql（过程号10），参数依次为语句、参数声明及各命名参数
		void Rpc(byte[] m, BinaryWriter w)
		{
			BinaryReader r = new BinaryReader(new MemoryStream(m));
			r.ReadBytes(r.ReadInt32() - 4 + 6);
			string stmt = null;
			Dictionary<string, object> args = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
			for (int i = 0; r.BaseStream.Position < m.Length; i++)
			{
				string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
				r.ReadByte();
				byte type = r.ReadByte();
				int len;
				object value;
				if (type == 0x26)			//INTN
				{
					r.ReadByte();
					value = r.ReadByte() == 0 ? DBNull.Value : (object)r.ReadInt32();
				}
				else if (type == 0xE7)		//NVARCHAR
				{
					r.ReadBytes(7);
					value = (len = r.ReadUInt16()) == 0xFFFF ? DBNull.Value : (object)Encoding.Unicode.GetString(r.ReadBytes(len));
				}
				else
					throw new NotSupportedException("parameter type 0x" + type.ToString("X2"));
				if (i == 0)
					stmt = (string)value;
				else if (i > 1)
					args[name] = value;
			}
			Run(stmt, args, w);
		}

		//--执行一批语句：模拟存储过程的创建与调用，其余语句交给SQLite
		void Run(string sql, Dictionary<string, object> args, BinaryWriter w)
		{
			sql = Regex.Replace(sql, @"\bN'", "'");		//N'...'：SQLite的字符串本为Unicode
			Match create = Regex.Match(sql, @"^\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)(.*?)\bAS\b(.*)$", Options);
			Match exec = Regex.Match(sql, @"^\s*EXEC(?:UTE)?\s+(\w+)(.*)$", Options);
			// Procedure bodies are stored as text and run as SQLite SQL, with EXEC arguments bound
			// to the declared parameter names by position, instead of being compiled as T-SQL as
			// in SQL Server.
			if (create.Success)
			{
				Dictionary<string, object> proc = new Dictionary<string, object>();
				proc["@Name"] = create.Groups[1].Value;
				proc["@Params"] = string.Join(" ", Regex.Split(Regex.Replace(create.Groups[2].Value, @"[^@\w]+\w*(\([^)]*\))?", " ").Trim(), " +"));
				proc["@Body"] = create.Groups[3].Value;
				Execute("CREATE TABLE IF NOT EXISTS Procedures (Name TEXT PRIMARY KEY COLLATE NOCASE, Params TEXT, Body TEXT);" +
					"INSERT OR REPLACE INTO Procedures VALUES (@Name, @Params, @Body)", proc, w);
				return;
			}
			if (!exec.Success)
			{
				Execute(sql, args, w);
				return;
			}
			string[] names = null;
			string body = null;
			using (SqliteCommand c = new SqliteCommand("SELECT Params, Body FROM Procedures WHERE Name = @Name", db))
			{
				c.Parameters.AddWithValue("@Name", exec.Groups[1].Value);
				using (SqliteDataReader r = c.ExecuteReader())
					if (r.Read())
					{
						names = r.GetString(0).Split(' ');
						body = r.GetString(1);
					}
			}
			if (body == null)
				throw new Exception("Could not find stored procedure '" + exec.Groups[1].Value + "'.");
			Dictionary<string, object> bound = new Dictionary<string, object>();
			MatchCollection values = Regex.Matches(exec.Groups[2].Value.Trim(), @"\s*('(?:[^']|'')*'|[^,]+?)\s*(?:,|$)", Options);
			for (int i = 0; i < values.Count; i++)
			{
				string v = values[i].Groups[1].Value;
				bound[names[i]] = v.StartsWith("@") ? args[v] : v.EndsWith("'") ?
					v.Substring(1, v.Length - 2).Replace("''", "'") : (object)long.Parse(v);
			}
			Execute(body, bound, w);
		}

		//--在SQLite中执行：每个结果集回送COLMETADATA及各行（文本为NVARCHAR，整数为INT），最后回送受影响行数
		void Execute(string sql, Dictionary<string, object> args, BinaryWriter w)
		{
			using (SqliteCommand c = new SqliteCommand(sql, db))
			{
				foreach (KeyValuePair<string, object> a in args)
					c.Parameters.AddWithValue(a.Key, a.Value);
				using (SqliteDataReader r = c.ExecuteReader())
				{
					do
					{
						if (r.FieldCount == 0)
							continue;
						bool[] isInt = new bool[r.FieldCount];
						w.Write((byte)0x81);
						w.Write((ushort)r.FieldCount);
						for (int i = 0; i < r.FieldCount; i++)
						{
							// Only INT and NVARCHAR columns are sent: integers become 4-byte INT
							// and every other type is sent as text, whereas SQL Server sends each
							// column's declared type.
							isInt[i] = r.GetFieldType(i) == typeof(long) || r.GetFieldType(i) == typeof(int);
							w.Write(0);
							w.Write((ushort)1);
							w.Write(isInt[i] ? new byte[] {0x26, 4} : new byte[] {0xE7, 0x40, 0x1F});
							if (!isInt[i])
								w.Write(Collation);
							BVarChar(w, r.GetName(i));
						}
						long rows = 0;
						for (; r.Read(); rows++)
						{
							w.Write((byte)0xD1);
							for (int i = 0; i < r.FieldCount; i++)
							{
								object v = r.GetValue(i);
								if (v is DBNull)
									w.Write(isInt[i] ? new byte[] {0} : new byte[] {0xFF, 0xFF});
								else if (isInt[i])
								{
									w.Write((byte)4);
									w.Write(Convert.ToInt32(v));
								}
								else
								{
									byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(v));
									w.Write((ushort)text.Length);
									w.Write(text);
								}
							}
						}
						Done(w, 0x11, rows);
					} while (r.NextResult());
					Done(w, 0x10, Math.Max(r.RecordsAffected, 0));
				}
			}
		}

		static void BVarChar(BinaryWriter w, string s)
		{
			w.Write((byte)s.Length);
			w.Write(Encoding.Unicode.GetBytes(s));
		}

		static void Done(BinaryWriter w, int status, long count)
		{
			w.Write((byte)0xFD);
			w.Write((ushort)status);
			w.Write((ushort)0);
			w.Write(count);
		}

		//--ERROR标记（级别16），随后为带错误位的DONE
		static void Error(BinaryWriter w, string message)
		{
			byte[] text = Encoding.Unicode.GetBytes(message);
			w.Write((byte)0xAA);
			w.Write((ushort)(14 + text.Length));
			// Every error carries number 50000, state 1 and severity 16, whereas SQL Server
			// reports the number of the actual error.
			w.Write(50000);
			w.Write(new byte[] {1, 16});
			w.Write((ushort)message.Length);
			w.Write(text);
			w.Write(new byte[] {0, 0});
			w.Write(1);
			Done(w, 2, 0);
		}
	}
}
