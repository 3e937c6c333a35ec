/*
 * Campaign records are checked in memory and then written through stored procedures. MSCampEntity
 * supplies the shared parts: a connection fetched again before each save, and the m_ValidInSystem
 * flag. MSCampaign builds on them. SaveToDatabase runs DBValidate, requires the customer to be
 * saved already, then inserts or updates depending on the flag. The first successful insert stores
 * the id the procedure returns and sets the flag, so every later save of the same object is an
 * update. Constructors treat the sentinels (CampUndefined, CampDateUndefined, null) as "keep the
 * field's default".
 */
using System;
using System.Data;
using System.Data.SqlClient;

// Root class for all Campaign components, implements connection
// for database queries to get campaign data
namespace Microsoft.CommerceServer.Test.CampGen
{
	/// <summary>
	/// Base for every stored entity; subclasses override DBValidate and SaveToDatabase, while the
	/// base versions report invalid and do nothing.
	/// </summary>
	public abstract class MSCampEntity
	{
		// default constructor
		protected MSCampEntity()
		{}

		// refreshes connection from database
		protected void RefreshConnection()
		{
			// retrieve connection from db resource database
			m_Conn = MSCampDBResource.GetInstance().Connection;
			// The connection comes from MSCampDBResource.GetInstance() on every call, so each save
			// uses whatever connection that object holds at the time; a null one stops the save
			// with MSCampException before any command is built.
			if (m_Conn==null)
				throw new MSCampException("Campaign database connection is null.");
		}

		/// <summary>
		/// Becomes true only after a subclass's SaveToDatabase has stored the record; dependent
		/// entities check it so that their related records are saved first.
		/// </summary>
		public bool ValidInSystem
		{
			get
			{
				return m_ValidInSystem;
			}
		}

		// member variables

		// this entity is valid in database
		protected bool m_ValidInSystem =  false;

		// SQL connection
		protected SqlConnection m_Conn = null;

		/// <summary>
		/// An entity that does not override this never passes validation.
		/// </summary>
		public virtual bool DBValidate()
		{
			return false;
		}

		public virtual void LoadFromDatabase()
		{
		}

		public virtual void SaveToDatabase()
		{
		}
	}

	// Campaign object, holds all campaign data
	public class MSCampaign : MSCampEntity
	{
		// default constructor
		public MSCampaign() {}

		// constructor
		public MSCampaign (
			string campName,
			MSCustomer cust
			) :
		this (
			DateTime.Today,
			DateTime.Today.AddMonths(3),
			campName,
			MSCampConstants.CampUndefined,
			0,
			true,
			cust)
		{}

		// constructor
		public MSCampaign	(
			System.DateTime campStart,
			System.DateTime campEnd,
			string campName,
			int eventType,
			int eventSched,
			bool campLevelGoal,
			MSCustomer cust 
			):
		this (
			campStart,
			campEnd,
			campName,
			eventType,
			eventSched,
			campLevelGoal,
			cust,
			MSCampConstants.CampDateUndefined,
			MSCampConstants.CampDateUndefined,
			MSCampConstants.CampDateUndefined,
			null,
			true,
			null)
		{}
		
		// constructor
		public MSCampaign	(
			System.DateTime campStart,
			System.DateTime campEnd,
			string campName,
			int eventType,
			int eventSched,
			bool campLevelGoal,
			MSCustomer cust,
			System.DateTime campArchived,
			System.DateTime campExported,
			System.DateTime campModified,
			string campModifiedby,
			bool campActive,
			string campComments
			)
		{
			// Each field is assigned only when its argument differs from its sentinel, so
			// CampUndefined, CampDateUndefined or null leave the initializer value. The
			// two-argument constructor passes today, three months later, CampUndefined for the
			// event type (so CampaignEvent_Request, 0, stays) and 0 for the schedule, which is
			// stored because only -1 counts as undefined. Example: new MSCampaign("Spring", cust)
			// gives start today, end three months on, event type 0, schedule 0, which already
			// meets the date and schedule checks in DBValidate.
			if (campStart!=MSCampConstants.CampDateUndefined)
				m_CampStart = campStart;
			if (campEnd!=MSCampConstants.CampDateUndefined)
				m_CampEnd = campEnd;
			if (campName!=null)
				m_CampName = campName;
			if (eventType!=MSCampConstants.CampUndefined)
				m_EventType = eventType;
			if (eventSched!=MSCampConstants.CampUndefined)
				m_EventSched = eventSched;
			// These two flags have no sentinel, so they are always overwritten; the shorter
			// constructors pass true for both.
			m_CampLevelGoal = campLevelGoal;
			if (cust!=null)
				m_Cust = cust;
			if (campArchived!=MSCampConstants.CampDateUndefined)
				m_CampArchived = campArchived;
			if (campExported!=MSCampConstants.CampDateUndefined)
				m_CampExported = campExported;
			if (campModified!=MSCampConstants.CampDateUndefined)
				m_CampModified = campModified;
			if (campModifiedby!=null)
				m_CampModifiedby = campModifiedby;
			m_CampActive = campActive;
			if (campComments!=null)
				m_CampComments = campComments;
		}

		// property getter/setters

		// get campaign id
		public int CampaignId
		{
			get
			{
				return m_CampId;
			}
		}

		// get/set campaign name
		public string CampaignName
		{
			get
			{
				return m_CampName;
			}
			set
			{
				m_CampName=value;
			}
		}

		// get/set campaign starting date
		public System.DateTime StartDate
		{
			get
			{
				return m_CampStart;
			}
			set
			{
				m_CampStart=value;
			}
		}

		// get/set campaign end date
		public System.DateTime EndDate
		{
			get
			{
				return m_CampEnd;
			}
			set
			{
				m_CampEnd=value;
			}
		}

		// get/set campaign archived date
		public System.DateTime DateArchived
		{
			get
			{
				return m_CampArchived;
			}
			set
			{
				m_CampArchived=value;
			}
		}

		// get/set campaign exported date
		public System.DateTime DateExported
		{
			get
			{
				return m_CampExported;
			}
			set
			{
				m_CampExported=value;
			}
		}

		// get/set campaign last modified date
		public System.DateTime DateModified
		{
			get
			{
				return m_CampModified;
			}
			set
			{
				m_CampModified=value;
			}
		}

		// get/set campaign last modifier
		public string ModifiedBy
		{
			get
			{
				return m_CampModifiedby;
			}
			set
			{
				m_CampModifiedby=value;
			}
		}

		// get/set campaign comments
		public string Comments
		{
			get
			{
				return m_CampComments;
			}
			set
			{
				m_CampComments=value;
			}
		}

		// get/set campaign level goal flag
		public bool CampLevelGoal
		{
			get
			{
				return m_CampLevelGoal;
			}
			set
			{
				m_CampLevelGoal=value;
			}
		}

		// get/set campaign event type
		public int EventType
		{
			get
			{
				return m_EventType;
			}
			set
			{
				m_EventType=value;
			}
		}

		// get/set campaign event schedule
		public int EventScheduled
		{
			get
			{
				return m_EventSched;
			}
			set
			{
				m_EventSched=value;
			}
		}

		// get/set campaign customer
		public MSCustomer Customer
		{
			get
			{
				return m_Cust;
			}
			set
			{
				m_Cust=value;
			}
		}

		// get/set campaign activity flag
		public bool CampaignActive
		{
			get
			{
				return m_CampActive;
			}
			set
			{
				m_CampActive=value;
			}
		}

		// routine to validate in-memory campaign data completeness
		public override bool DBValidate()
		{
			// must have a customer entity
			if (m_Cust==null)
				return false;
			// if the customer entity has invalid contents and is not in system
			else if ((m_Cust.CustId == MSCampConstants.CampUndefined) && 
					 (!m_Cust.DBValidate() ) )
				return false;
			// validate campaign start/end dates
			else if (m_CampStart == MSCampConstants.CampDateUndefined ||
					 m_CampEnd == MSCampConstants.CampDateUndefined)
				return false;
			// validate campaign name
			else if (m_CampName==null)
				return false;
			// validate campaign event schedule type
			else if (m_EventSched==MSCampConstants.CampUndefined)
				return false;
			// campaign start date should be smaller than end date
			else if (DateTime.Compare(m_CampStart, m_CampEnd)>0)
				return false;
			else
				return true;
		}

		// routine to post campaign instance data into database
		public override void SaveToDatabase()
		{
            // Validation comes first so that m_Cust is known to be non-null before it is
            // dereferenced below. DBValidate accepts a customer that already has an id without
            // rechecking it, but the customer must still have been saved by its own object,
            // because its CustId goes into @customer_id. Equal start and end dates pass, since
            // only a start after the end is rejected.
            if (!DBValidate())
				throw new MSCampException("Campaign data is not valid.");
			// if the customer is not in system
			if (!m_Cust.ValidInSystem)
				throw new MSCampException("Please save customer into database first.");

			// The connection is fetched only after all checks, so invalid data throws without
			// touching the database.
			RefreshConnection();

			// Create a command object
			SqlCommand sql = new SqlCommand();
            sql.Connection = m_Conn;
			sql.CommandType = CommandType.StoredProcedure;
			// The flag chooses sp_InsertCampaign for a campaign this object has never saved and
			// sp_UpdateCampaign afterwards; both get the same ten data parameters and differ only
			// in the id parameter.
			if (m_ValidInSystem) 
				sql.CommandText = "sp_UpdateCampaign";
			else
				sql.CommandText = "sp_InsertCampaign";

			// Load parameters
			SqlParameter parm1 = sql.Parameters.Add (
				           /* Name      */ "@dt_camp_start",
				           /* Type      */ SqlDbType.DateTime);
			parm1.Value=m_CampStart;

			SqlParameter parm2 = sql.Parameters.Add (
				           /* Name      */ "@dt_camp_end",
				           /* Type      */ SqlDbType.DateTime);
			parm2.Value=m_CampEnd;

			SqlParameter parm3 = sql.Parameters.Add (
				           /* Name      */ "@camp_name",
				           /* Type      */ SqlDbType.NVarChar,
				           /* Length    */ 50);
			parm3.Value=m_CampName;

			SqlParameter parm4 = sql.Parameters.Add (
				           /* Name      */ "@event_type_id",
				           /* Type      */ SqlDbType.Int);
			// m_EventType is not validated; it starts at CampaignEvent_Request (0) and so always
			// has a value to send.
			parm4.Value=m_EventType;

			SqlParameter parm5 = sql.Parameters.Add (
				           /* Name      */ "@camp_events_sched",
					   /* Type      */ SqlDbType.Int);
			parm5.Value=m_EventSched;
				
			SqlParameter parm6 = sql.Parameters.Add (
				           /* Name      */ "@camp_level_goals",
				           /* Type      */ SqlDbType.Bit);
			parm6.Value=m_CampLevelGoal;

			SqlParameter parm7 = sql.Parameters.Add (
				           /* Name      */ "@customer_id",
				           /* Type      */ SqlDbType.Int);
			parm7.Value=m_Cust.CustId;

			SqlParameter parm8 = sql.Parameters.Add (
				           /* Name      */ "@camp_modified_by",
				           /* Type      */ SqlDbType.NVarChar,
				           /* Length    */ 25 );
			// DBNull.Value is how ADO.NET sends SQL NULL, so an unset modifier or comment is
			// stored as NULL.
			if (m_CampModifiedby!=null)
				parm8.Value=m_CampModifiedby;
			else
				parm8.Value=System.DBNull.Value;

			SqlParameter parm9 = sql.Parameters.Add (
				           /* Name      */ "@camp_active",
				           /* Type      */ SqlDbType.Bit);
			parm9.Value=m_CampActive;

			SqlParameter parm10 = sql.Parameters.Add (
				           /* Name      */ "@camp_comments",
				          /* Type      */ SqlDbType.NVarChar,
				          /* Length    */ 255 );
            if (m_CampComments!=null)
				parm10.Value=m_CampComments;
			else
				parm10.Value=System.DBNull.Value;

			// An update identifies the row by @camp_id; an insert declares @o_camp_id as output
			// for the procedure to fill with the new id.
			if (m_ValidInSystem)
			{
				SqlParameter parm11 = sql.Parameters.Add (
					           /* Name      */ "@camp_id",
					           /* Type      */ SqlDbType.Int);
				parm11.Value=m_CampId;
			}
			else
			{
				SqlParameter parm12 = sql.Parameters.Add (
					           /* Name      */ "@o_camp_id",
					           /* Type      */ SqlDbType.Int);
				parm12.Direction=ParameterDirection.Output;
			}

			// execute the procedure
			sql.ExecuteNonQuery();

			// retrieve campaign id if it is new and reset campaign in system flag
			if (!m_ValidInSystem)
			{
				// The output value is converted through its text form. Example: if
				// sp_InsertCampaign sets @o_camp_id to 42, CampaignId becomes 42 and the next
				// SaveToDatabase runs sp_UpdateCampaign with @camp_id = 42.
				m_CampId =
				    System.Int32.Parse(sql.Parameters["@o_camp_id"].Value.ToString());
				m_ValidInSystem = true;
			}
            sql.Dispose();
		}

		// member variables
		private int m_CampId						= MSCampConstants.CampUndefined;
		/// <summary>
		/// DBValidate refuses to save while start or end still holds CampDateUndefined
		/// (DateTime.MinValue).
		/// </summary>
		private System.DateTime m_CampStart			= MSCampConstants.CampDateUndefined;
		private System.DateTime m_CampEnd			= MSCampConstants.CampDateUndefined;
		private string m_CampName					= null;
		private int m_EventType						= MSCampConstants.CampaignEvent_Request;
		/// <summary>
		/// Stays -1 until set, and DBValidate rejects -1, so a campaign made with the default
		/// constructor needs EventScheduled set before saving.
		/// </summary>
		private int m_EventSched					= MSCampConstants.CampUndefined;
		private bool m_CampLevelGoal				= true;
		private MSCustomer m_Cust					= null;
		private System.DateTime m_CampArchived		= MSCampConstants.CampDateUndefined;
		private System.DateTime m_CampExported		= MSCampConstants.CampDateUndefined;
		private System.DateTime m_CampModified		= MSCampConstants.CampDateUndefined;
		private string m_CampModifiedby				= null;
		private bool m_CampActive					= true;
		private string m_CampComments				= null;
	}
}
