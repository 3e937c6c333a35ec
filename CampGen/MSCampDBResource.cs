/*
 * Holds one open connection to the campaign database for the whole run; Init creates it and
 * GetInstance fetches it, returning null until Init has run. CleanupCampaignDatabase empties the
 * campaign tables for a fresh run. The Max methods report the highest stored ID of each table, or
 * 0 when the table is empty or the query fails. Dispose closes the connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.CommerceServer.Test.CampGen
{
	public class MSCampDBResource : IDisposable
	{
		public static void Init (string connStr)
		{
			_dbResource = new MSCampDBResource (connStr);
		}

		public static MSCampDBResource GetInstance()
		{
			return _dbResource;
		}

		// provided for a private constructor in singleton mode
        private string m_ConnString;
		private SqlConnection m_Conn = null;
		/// <summary>
		/// The connection is opened here, so any failure in creating or opening it surfaces from
		/// Init as an MSCampException with a fixed message.
		/// </summary>
		private MSCampDBResource (string connStr)
		{
			try
			{
                m_ConnString = connStr;
                
				m_Conn = new SqlConnection(m_ConnString);
				m_Conn.Open();
			}
			catch (Exception)
			{
				throw new MSCampException ("Can't connect to Campaign database. Please double check the campagin database connection string.");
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

		// important: delete counter data in counter tables, insert counter table then
		public void CleanupCampaignDatabase()
		{
			// One command is reused and only its text changes. Tables are emptied in a fixed
			// sequence that clears the target and the xref or detail tables ahead of the tables
			// they are named after, so keep that sequence when adding a table. A failing delete
			// throws and leaves the later tables untouched.
			SqlCommand	comm = new SqlCommand ("delete from target", m_Conn);
			comm.CommandType = CommandType.Text;
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from page_group_xref";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from page_group";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from target_group_xref";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from target_group";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from order_discount_misc";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from order_discount_expression";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from order_discount";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from ad_item";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from campaign_item";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from creative_property_value";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from creative";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from campaign";
			comm.ExecuteNonQuery();

			comm.CommandText = "delete from customer";
			comm.ExecuteNonQuery();

			comm.Dispose();
		}

		private int FetchMaxIntFromResult (SqlCommand comm)
		{
			int ret = 0;
			try
			{
				// MAX over an empty table gives SQL NULL, which ExecuteScalar returns as DBNull.
				// Its ToString is empty, so Int32.Parse throws and the catch turns that into 0;
				// for example, an empty customer table makes MaxCustomerId return 0.
				ret = Int32.Parse (comm.ExecuteScalar().ToString());
			}
			catch (Exception)
			{
				// no data in database or pass wrong parameters in sp_Execute..., do nothing.
				ret = 0;
			}
			return ret;
		}

		public int MaxCustomerId()
		{
			// Each Max method builds its own command on the shared connection and disposes of it
			// after the read.
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_customer_id) from customer", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}

		public int MaxCampId()
		{
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_camp_id) from campaign", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}

		public int MaxCampItemId()
		{
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_campitem_id) from campaign_item", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}

		public int MaxCreativeId()
		{
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_creative_id) from creative", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}

		public int MaxPageGroupId()
		{
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_pg_id) from page_group", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}

		public int MaxTargetGroupId()
		{
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_targroup_id) from target_group", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}

		public int MaxAdId()
		{
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_aditem_id) from ad_item", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}

		public int MaxDiscountId()
		{
			SqlCommand	newCmd = new SqlCommand ("select MAX(i_disc_id) from order_discount", m_Conn);
			newCmd.CommandType = CommandType.Text;
			int ret = FetchMaxIntFromResult (newCmd);
			newCmd.Dispose();
			return ret;
		}
		/// <summary>
		/// Static, so every caller of GetInstance gets the same connection.
		/// </summary>
		private static MSCampDBResource _dbResource = null;
	}
}
