/*
 * Starts the SQL Server stand-in (stubs/sqlserver.py) on a free port with a fresh database file,
 * and stops it at the end. Rows are read back and set up through SqlClient, as any client does.
 */
using System;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace DiscountPop.Tests
{
	public class StandIn : IDisposable
	{
		public string ConnStr;
		Process server;
		string dbFile = Path.GetTempFileName();

		public StandIn()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/sqlserver.py")))
				dir = Path.GetDirectoryName(dir.TrimEnd('/'));
			int port = FreePort();
			ProcessStartInfo info = new ProcessStartInfo("python3",
				"\"" + Path.Combine(dir, "stubs/sqlserver.py") + "\" --port " + port + " --db \"" + dbFile + "\"");
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			server = Process.Start(info);
			server.StandardOutput.ReadLine();
			ConnStr = "Data Source=127.0.0.1," + port + ";User ID=sa;Password=x;Initial Catalog=Retail_commerce";
		}

		// a port on 127.0.0.1 that nothing listens on
		public static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static string[] Tables = { "target", "page_group_xref", "page_group", "target_group_xref", "target_group",
			"order_discount_misc", "order_discount_expression", "order_discount", "ad_item", "campaign_item",
			"creative_property_value", "creative", "campaign", "customer" };

		// empties the campaign tables and gives the expression store these rows, e.g. "(1, 'CAMPAIGNS')"
		public void Reset(string expressions)
		{
			foreach (string table in Tables)
				Exec("delete from " + table);
			Exec("delete from ES_ExprInfo");
			Exec("insert into ES_ExprInfo values " + expressions);
		}

		public object Scalar(string sql)
		{
			using (SqlConnection c = new SqlConnection(ConnStr))
			{
				c.Open();
				return new SqlCommand(sql, c).ExecuteScalar();
			}
		}

		public int Count(string sql)
		{
			return Convert.ToInt32(Scalar("select count(*) from " + sql));
		}

		public void Exec(string sql)
		{
			Scalar(sql);
		}

		public void Dispose()
		{
			server.Kill();
			server.WaitForExit();
			File.Delete(dbFile);
		}
	}
}
