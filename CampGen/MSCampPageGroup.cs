/*
 * Page groups are records with a name and a description, created once through
 * sp_InsertPageGroupMain, which returns the new id. Campaign items refuse to save until each of
 * their groups has that id, and then link to the groups by it. There is no update path: once
 * saved, the object is never written again.
 */
using System;
using System.Data;
using System.Data.SqlClient;

// Page Group Object
namespace Microsoft.CommerceServer.Test.CampGen
{
    public class MSCampPageGroup : MSCampEntity
    {
		// default constructor
		public MSCampPageGroup() {}

		// constructor
		public MSCampPageGroup(string name, string desc)
		{
			if (name!=null)
				m_PageGroupName = name;
			if (desc!=null)
				m_PageGroupDescription=desc;
		}

		// property getters/setters

		// get page group id
		public int Id
		{
			get
			{
				return m_PageGroupId;
			}
		}

		// get/set page group name
		public string Name
		{
			get
			{
				return m_PageGroupName;
			}
			set
			{
				m_PageGroupName=value;
			}
		}

		// get/set page group description
		public string Description
		{
			get
			{
				return m_PageGroupDescription;
			}
			set
			{
				m_PageGroupDescription=value;
			}
		}

		// validate database contents
		public override bool DBValidate()
		{
			// page group name must be specified
			if (m_PageGroupName ==null)
				return false;
			// page group description must be specified
			else if (m_PageGroupDescription==null)
				return false;
			else
				return true;
		}

		// post data into database
		public override void SaveToDatabase()
		{
			// A saved group makes this call return without any database work, so changes to Name
			// or Description after the first save stay in memory only.
			if (m_ValidInSystem)
				return;
			if (!DBValidate())
				throw new MSCampException("Page Group data is not valid.");

			RefreshConnection();

			SqlCommand sql = new SqlCommand();
            sql.Connection = m_Conn;
			sql.CommandType = CommandType.StoredProcedure;

			sql.CommandText = "sp_InsertPageGroupMain";

			// load parameters
			SqlParameter parm1 = sql.Parameters.Add (
				           /* Name      */ "@pg_tag",
				           /* Type      */ SqlDbType.NVarChar,
				           /* Length    */ 25);
			// DBValidate has already ensured the name and description are non-null; they are sent
			// as NVarChar(25) and NVarChar(255).
			parm1.Value=m_PageGroupName;

			SqlParameter parm2 = sql.Parameters.Add (
				           /* Name      */ "@pg_description",
				           /* Type      */ SqlDbType.NVarChar,
				           /* Length    */ 255);
			parm2.Value=m_PageGroupDescription;

			SqlParameter parm3 = sql.Parameters.Add (
				           /* Name      */ "@o_pg_id",
				           /* Type      */ SqlDbType.Int);
			parm3.Direction=ParameterDirection.Output;

			sql.ExecuteNonQuery();

			// This id is what MSCampaignItem writes into page_group_xref as @pagegroup_id.
			m_PageGroupId =
				System.Int32.Parse(sql.Parameters["@o_pg_id"].Value.ToString());
			m_ValidInSystem = true;
            sql.Dispose();
		}

		// private member variables
		// gets initialized after post into database
		private int m_PageGroupId			= MSCampConstants.CampUndefined;
		private string m_PageGroupName		= null;
		private string m_PageGroupDescription	= null;
    }
}
