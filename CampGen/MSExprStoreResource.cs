/*
 * Opens one connection to the expression store at Init. In the same step it reads the IDs of
 * CAMPAIGNS expressions into TargetExpressions and of CATALOG expressions into ProductExpressions.
 * The lists are filled once and never reloaded. The properties hand out the lists themselves, so a
 * change made by one caller is seen by every other caller.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.CommerceServer.Test.CampGen
{
	/// <summary>
	/// singleton pattern: provide a global access to the database connection object during program execution.
	/// </summary>
	public class MSExprStoreResource
	{
		// can only be accessed after one-time inited by Init
		public static void Init (string connStr)
		{
			_exprStore = new MSExprStoreResource (connStr);
		}

		public static MSExprStoreResource GetInstance()
		{
			return _exprStore;
		}

		// provided for a private constructor in singleton mode
		private string m_ConnString;
		private SqlConnection m_Conn = null;
		private MSExprStoreResource (string connStr)
		{
			try
			{
                m_ConnString = connStr;
                
				m_Conn = new SqlConnection(m_ConnString);
				m_Conn.Open();
			}
			catch (Exception)
			{
				throw new MSCampException ("Can't connect to Expression database. Please double check the expression database connection string.");
			}
			// Runs after the connection opens and outside the try, so a query failure here
			// propagates as the SqlClient exception rather than as MSCampException, after the
			// connection is closed, since no instance is kept to close it later.
			try
			{
				GetExpressions();
			}
			catch (Exception)
			{
				m_Conn.Close();
				throw;
			}
		}

        public void Dispose()
		{
			if (m_Conn != null)
				m_Conn.Close();
		}
		
		internal SqlConnection Connection
		{
			get { return m_Conn; }
		}

		private ArrayList m_ProductExpressions = new ArrayList();

		public ArrayList ProductExpressions
		{
			get { return m_ProductExpressions; }
		}
	
		private ArrayList m_TargetExpressions = new ArrayList();

		public ArrayList TargetExpressions
		{
			get { return m_TargetExpressions; }
		}

		private void GetExpressions()
		{
			SqlCommand	comm = new SqlCommand();
			comm.Connection = m_Conn;
			comm.CommandType = CommandType.Text;
			comm.CommandText = "SELECT ExprID FROM ES_ExprInfo WHERE Category = 'CAMPAIGNS'";

			SqlDataReader	reader = comm.ExecuteReader();
			while (reader.Read())
				m_TargetExpressions.Add (reader.GetInt32(0));
			// Closing the reader frees the connection for the second ExecuteReader on the same
			// command; GetInt32 requires ExprID to be an int column.
			reader.Close();

			comm.CommandText = "SELECT ExprID FROM ES_ExprInfo WHERE Category = 'CATALOG'";
			reader = comm.ExecuteReader();
			while (reader.Read())
				m_ProductExpressions.Add (reader.GetInt32(0));
			reader.Close(); 
			comm.Dispose();
		}

		private	static MSExprStoreResource _exprStore = null;
	}
}
