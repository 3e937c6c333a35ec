/*
 * Models a customer, by default an advertiser, and writes it to the campaign database.
 * Constructors set only the arguments that differ from the null or CampUndefined sentinels and
 * leave the field defaults otherwise. SaveToDatabase checks DBValidate, then calls the insert or
 * update stored procedure depending on the inherited m_ValidInSystem flag. On insert it reads back
 * the new customer ID, so later saves update the same row. Null strings are sent as empty strings
 * and an undefined industry as NULL; the dates, user name and password are kept in memory only.
 */
using System;

namespace Microsoft.CommerceServer.Test.CampGen
{
	public class MSCustomer : MSCampEntity
	{
		private int m_CustId = MSCampConstants.CampUndefined;
		private int m_IndusId = MSCampConstants.CampUndefined;
		/// <summary>
		/// Default type; DBValidate fails only if a caller sets it to CampUndefined.
		/// </summary>
		private int m_CustType = MSCampConstants.CustomerType_Advertiser;
		private string m_CustName = null;
		private string m_CustContact = null;
		private string m_CustUrl = null;
		private string m_CustAddr = null;
		private string m_CustPhone = null;
		private string m_CustFax = null;
		private string m_CustEmail = null;
		private string m_CustModifiedby = null;
		private DateTime m_CustExported = MSCampConstants.CampDateUndefined;
		private DateTime m_CustModified = MSCampConstants.CampDateUndefined;
		private string m_CustComments = null;
		private DateTime m_CustArchived = MSCampConstants.CampDateUndefined;

		// currently not in use
		private string m_CustUsername = null;
		private string m_CustPassword = null;

		public MSCustomer()
		{
		}

		/// <summary>
		/// Passes an empty URL, so a customer built from a name alone still passes DBValidate,
		/// which needs a non-null URL.
		/// </summary>
		public MSCustomer (string custName)
			: this (custName, "")
		{
		}
		
		/// <summary>
		/// Passes CampUndefined for industry and type, so the full constructor skips both: industry
		/// stays undefined and type stays Advertiser.
		/// </summary>
		public MSCustomer (string custName, string custUrl)
			: this (MSCampConstants.CampUndefined, MSCampConstants.CampUndefined,
			custName, custUrl, null, null, null, null, MSCampConstants.CampDateUndefined, MSCampConstants.CampDateUndefined,
			null, MSCampConstants.CampDateUndefined, null, null, null)
		{
		}

		/// <summary>
		/// Every argument equal to null or its sentinel is skipped, so this constructor cannot be
		/// used to clear a field. There is no contact argument; set Contact afterwards.
		/// </summary>
		public MSCustomer (int indusId, int custType, string custName, string custUrl, string custAddr, string custPhone, string custFax, 
			string custEmail, DateTime custExported, DateTime custModified, string custModifiedby, DateTime custArchived,
			string custComments, string custUserName, string custPassword)
		{
			if (indusId != MSCampConstants.CampUndefined)
				m_IndusId = indusId;
			if (custType != MSCampConstants.CampUndefined)
				m_CustType = custType;
			if (custName != null)
				m_CustName = custName;
			if (custUrl != null)
				m_CustUrl = custUrl;
			if (custAddr != null)
				m_CustAddr = custAddr;
			if (custPhone != null)
				m_CustPhone = custPhone;
			if (custFax != null)
				m_CustFax = custFax;
			if (custEmail != null)
				m_CustEmail = custEmail;
			if (custExported != MSCampConstants.CampDateUndefined)
				m_CustExported = custExported;
			if (custModified != MSCampConstants.CampDateUndefined)
				m_CustModified = custModified;
			if (custModifiedby != null)
				m_CustModifiedby = custModifiedby;
			if (custArchived != MSCampConstants.CampDateUndefined)
				m_CustArchived = custArchived;
			if (custComments != null)
				m_CustComments = custComments;
			if (custUserName != null)
				m_CustUsername = custUserName;
			if (custPassword != null)
				m_CustPassword = custPassword;
		}

		/// <summary>
		/// CampUndefined until the first insert returns an ID; there is no setter.
		/// </summary>
		public int CustId
		{
			get { return m_CustId; }
		}

		public string CustName
		{
			get { return m_CustName; }
			set { m_CustName = value; }
		}

		public int IndustryId
		{
			get { return m_IndusId; }
			set {m_IndusId = value; }
		}

		public int CustomerType
		{
			get { return m_CustType;}
			set { m_CustType = value; }
		}

		public string Contact
		{
			get { return m_CustContact; }
			set { m_CustContact = value; }
		}

		public string Url
		{
			get { return m_CustUrl; } 
			set { m_CustUrl = value; }
		}

		public string Address
		{
			get { return m_CustAddr; }
			set { m_CustAddr = value; }
		}

		public string Phone
		{
			get { return m_CustPhone; } 
			set { m_CustPhone = value; }
		}

		public string Fax
		{
			get { return m_CustFax; } 
			set { m_CustFax = value; }
		}

		public string Email
		{
			get { return m_CustEmail; } 
			set { m_CustEmail = value; }
		}
		
		public string ModifiedBy
		{
			get { return m_CustModifiedby; } 
			set { m_CustModifiedby = value; }
		}

		public DateTime DateExported
		{
			get { return m_CustExported; } 
			set { m_CustExported = value; }
		}

		public DateTime DateModified
		{
			get { return m_CustModified; }
			set { m_CustModified = value; }
		}

		public string Comments
		{
			get { return m_CustComments; }
			set { m_CustComments = value; }
		}

		public DateTime DateArchived
		{
			get { return m_CustArchived; } 
			set { m_CustArchived = value; }
		}

		public string UserName
		{
			get { return m_CustUsername; }
			set { m_CustUsername = value; }
		}

		/// <summary>
		/// Requires a name, a defined type and a URL, which may be empty; the other fields are
		/// optional.
		/// </summary>
		public override bool DBValidate()
		{
			if ((m_CustName != null) && (m_CustType != MSCampConstants.CampUndefined) && 
				(m_CustUrl != null))
				return true;
			else
				return false;
		}

		public override void SaveToDatabase()
		{
			// Invalid data throws before any database work, so nothing is written.
			if (!DBValidate())
				throw new  MSCampException ("Customer data is not valid.");
			RefreshConnection();

			System.Data.SqlClient.SqlCommand	comm = new System.Data.SqlClient.SqlCommand();
			comm.Connection = m_Conn;
			comm.CommandType = System.Data.CommandType.StoredProcedure;
			// The same parameter set serves both procedures; only the last parameter differs
			// between them.
			if (m_ValidInSystem)
				comm.CommandText = "sp_UpdateCustomer"; // update the object
			else
				comm.CommandText = "sp_InsertCustomer"; // add a new object

			// arguments for sp_InsertCustomer/sp_UpdateCustomer
			System.Data.SqlClient.SqlParameter arg1 = comm.Parameters.Add ("@industry_id", System.Data.SqlDbType.Int);
			// An industry left at CampUndefined goes to the procedure as NULL, unlike the strings
			// below, which become empty strings.
			if (m_IndusId != MSCampConstants.CampUndefined)
				arg1.Value = m_IndusId;
			else
				arg1.Value = System.DBNull.Value;

			// The name is sent as it is, because DBValidate has already ensured it is not null.
			System.Data.SqlClient.SqlParameter arg2 = comm.Parameters.Add ("@cust_name", System.Data.SqlDbType.NVarChar, 255);
			arg2.Value = m_CustName;

			System.Data.SqlClient.SqlParameter arg3 = comm.Parameters.Add ("@cust_contact", 
				System.Data.SqlDbType.NVarChar, 100);
			if (m_CustContact != null)
				arg3.Value = m_CustContact;
			else
				arg3.Value = "";

			System.Data.SqlClient.SqlParameter arg4 = comm.Parameters.Add ("@cust_url", 
				System.Data.SqlDbType.NVarChar, 255);
			if (m_CustUrl != null)
				arg4.Value = m_CustUrl;
			else
				arg4.Value = "";

			System.Data.SqlClient.SqlParameter arg5 = comm.Parameters.Add ("@cust_address", 
				System.Data.SqlDbType.NVarChar, 255);
			if (m_CustAddr != null)
				arg5.Value = m_CustAddr;
			else
				arg5.Value = "";

			System.Data.SqlClient.SqlParameter arg6 = comm.Parameters.Add ("@cust_type", System.Data.SqlDbType.Int);
			arg6.Value = m_CustType;

			System.Data.SqlClient.SqlParameter arg7 = comm.Parameters.Add ("@cust_phone", 
				System.Data.SqlDbType.NVarChar, 100);
			if (m_CustPhone != null)
				arg7.Value = m_CustPhone;
			else
				arg7.Value = "";

			System.Data.SqlClient.SqlParameter arg8 = comm.Parameters.Add ("@cust_fax", System.Data.SqlDbType.NVarChar, 100);
			if (m_CustFax != null)
				arg8.Value = m_CustFax;
			else
				arg8.Value = "";

			System.Data.SqlClient.SqlParameter arg9 = comm.Parameters.Add ("@cust_email",
				System.Data.SqlDbType.NVarChar, 100);
			if (m_CustEmail != null)
				arg9.Value = m_CustEmail;
			else
				arg9.Value = "";

			System.Data.SqlClient.SqlParameter arg10 = comm.Parameters.Add ("@cust_modified_by", System.Data.SqlDbType.NVarChar, 100);
			if (m_CustModifiedby != null)
				arg10.Value = m_CustModifiedby;
			else
				arg10.Value = "";

			System.Data.SqlClient.SqlParameter arg11 = comm.Parameters.Add ("@cust_comments", System.Data.SqlDbType.NVarChar, 255);
			if (m_CustComments != null)
				arg11.Value = m_CustComments;
			else
				arg11.Value = "";

			// An update identifies the row by the stored ID. An insert instead declares an output
			// parameter that the procedure fills with the new ID.
			if (m_ValidInSystem)
			{
				System.Data.SqlClient.SqlParameter arg12 = comm.Parameters.Add ("@cust_id", System.Data.SqlDbType.Int);
				arg12.Value = m_CustId;
			}
			else
			{
				System.Data.SqlClient.SqlParameter arg12 = comm.Parameters.Add ("@o_cust_id", System.Data.SqlDbType.Int);
				arg12.Direction = System.Data.ParameterDirection.Output;
			}

			// An error from the procedure throws before the ID is read, so the object stays
			// unsaved and a retry inserts again.
			comm.ExecuteNonQuery();
			if (!m_ValidInSystem)
			{
				// The output value is read as text and parsed. Marking the object valid makes any
				// further SaveToDatabase call take the update path.
				m_CustId = Int32.Parse (comm.Parameters["@o_cust_id"].Value.ToString());
				m_ValidInSystem = true;
			}
			comm.Dispose();
		}
	}
}
