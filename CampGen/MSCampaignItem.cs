/*
 * Campaign items link a campaign to an optional creative and to lists of page groups and target
 * groups. They are written through stored procedures plus two cross-reference tables. The class is
 * abstract, and the item type it carries must index the three-entry GUID table in MSCampConstants.
 * Saving follows a fixed order: DBValidate; a check that the campaign, creative and every group
 * already have database ids; the insert or update; then a full rewrite of the item's page group
 * and target group links. The id returned on the first insert switches later saves to updates.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace Microsoft.CommerceServer.Test.CampGen
{
	// abstract base class for campaign items
	public abstract class MSCampaignItem : MSCampEntity
	{
		// default constructor
		public MSCampaignItem() {}
		
		// constructor
		public MSCampaignItem	(
			MSCampCreative creative,
			int ciType,
			string ciName,
			MSCampaign camp
			) :
		this (
			creative,
			ciType,
			ciName,
			true,
			0,
			System.DateTime.Today,
			System.DateTime.Today.AddMonths(3),
			camp,
			MSCampConstants.CampDateUndefined,
			MSCampConstants.CampDateUndefined,
			MSCampConstants.CampDateUndefined,
			null,
			null,
			null,
			null)
		{}

		// constructor
		public MSCampaignItem
			(
			MSCampCreative creative,
			int ciType,
			string ciName,
			bool ciActive,
			int exposureLimit,
			System.DateTime ciStart,
			System.DateTime ciEnd,
			MSCampaign camp,
			System.DateTime ciArchived,
			System.DateTime ciExported,
			System.DateTime ciModified,
			string ciModifiedby,
			string ciComments,
			System.Collections.ArrayList pgs,
			System.Collections.ArrayList tgs
			) 
		{
			// As in MSCampaign, an argument is stored only when it differs from its sentinel. The
			// four-argument constructor passes active = true, exposure limit 0, today through
			// three months later, and null lists, so the item keeps its empty ArrayLists. A
			// non-null pgs or tgs replaces the field by reference, so the item and the caller
			// share that list object.
			if (creative!=null)
				m_Creative = creative;
			if (ciType!=MSCampConstants.CampUndefined)
				m_CampItemType = ciType;
			if (ciName!=null)
				m_CampItemName=ciName;
			m_CampItemActive = ciActive;
			// Passing CampUndefined (-1) keeps the default limit of 0 instead of the negative
			// value DBValidate would reject.
			if (exposureLimit!=MSCampConstants.CampUndefined)
				m_ExposureLimit = exposureLimit;
			if (ciStart!=MSCampConstants.CampDateUndefined)
				m_CampItemStart = ciStart;
			if (ciEnd!=MSCampConstants.CampDateUndefined)
				m_CampItemEnd = ciEnd;
			if (camp!=null)
				m_Camp = camp;
			if (ciArchived!=MSCampConstants.CampDateUndefined)
				m_CampItemArchived = ciArchived;
			if (ciExported!=MSCampConstants.CampDateUndefined)
				m_CampItemExported = ciExported;
			if (ciModified!=MSCampConstants.CampDateUndefined)
				m_CampItemModified = ciModified;
			if (ciModifiedby!=null)
				m_CampItemModifiedby = ciModifiedby;
			if (ciComments!=null)
				m_CampItemComments = ciComments;
			if (pgs!=null)
				m_PageGroups=pgs;
			if (tgs!=null)
				m_TargetGroups=tgs;	
		}
		
		// add a page group into campaign item
		public void AddPageGroup(MSCampPageGroup pg)
		{
			// ArrayList.Contains compares with Equals, which MSCampPageGroup does not override, so
			// the same object is never added twice but a different object with the same name is
			// accepted.
			if (!m_PageGroups.Contains(pg))
				m_PageGroups.Add(pg);
		}

		// remove a page group from campaign item
		public void RemovePageGroup(MSCampPageGroup pg)
		{
			// ArrayList.Remove does nothing when the group is absent. The database changes only at
			// the next SaveToDatabase, which rewrites all links.
			m_PageGroups.Remove(pg);
		}

		// add a target group into campaign item
		public void AddTargetGroup(MSCampTargetGroup tg)
		{
			// Same duplicate guard as AddPageGroup, using the target group's Equals.
			if (!m_TargetGroups.Contains(tg))
				m_TargetGroups.Add(tg);
		}

		// remove a target group from campaign item
		public void RemoveTargetGroup(MSCampTargetGroup tg)
		{
			m_TargetGroups.Remove(tg);
		}

		// property getter/setters

		// get campaign item id
		public int CampItemId
		{
			get
			{
				return m_CampItemId;
			}
		}

		// get/set campaign item name
		public string CampItemName
		{
			get
			{
				return m_CampItemName;
			}
			set
			{
				m_CampItemName=value;
			}
		}

		// get/set parent campaign
		public MSCampaign Campaign
		{
			get
			{
				return m_Camp;
			}
			set
			{
				m_Camp=value;
			}
		}

		// get/set campaign item activity flag
		public bool CampItemActive
		{
			get
			{
				return m_CampItemActive ;
			}
			set
			{
				m_CampItemActive=value;
			}
		}

		// get campaign item type
		public int CampItemType
		{
			get
			{	
				return m_CampItemType;
			}
		}

		// get GUID giving campaign item type
		public System.Guid GuidType
		{
			get
			{
				// CampItemType must be 0, 1 or 2 (Ad, Discount, DirectMail) to index the table;
				// CampUndefined or any other value throws IndexOutOfRangeException.
				return MSCampConstants.CampaignItemGuidType[m_CampItemType];
			}
		}

		// get/set creative
		public MSCampCreative Creative
		{
			get
			{
				return m_Creative ;
			}
			set
			{
				m_Creative=value;
			}
		}

		// get/set exposure limit
		public int ExposureLimit
		{
			get
			{
				return m_ExposureLimit;
			}
			set
			{
				m_ExposureLimit=value;
			}
		}

		// get/set campaign item starting date
		public System.DateTime StartDate
		{
			get
			{
				return m_CampItemStart;
			}
			set
			{
				m_CampItemStart =value ;
			}
		}

		// get/set campaign item end date
		public System.DateTime EndDate
		{
			get
			{
				return m_CampItemEnd;
			}
			set
			{
				m_CampItemEnd=value;
			}
		}

		// get/set campaign item archived date
		public System.DateTime DateArchived
		{
			get
			{
				return m_CampItemArchived;
			}
			set
			{
				m_CampItemArchived=value;
			}
		}

		// get/set campaign item exported date
		public System.DateTime DateExported
		{
			get
			{
				return m_CampItemExported;
			}
			set
			{
				m_CampItemExported=value;
			}
		}

		// get/set campaign item last modified date
		public System.DateTime DateModified
		{
			get
			{
				return m_CampItemModified;
			}
			set
			{
				m_CampItemModified=value;
			}
		}

		// get/set campaign item last modifier
		public string ModifiedBy
		{
			get
			{
				return m_CampItemModifiedby;
			}
			set
			{
				m_CampItemModifiedby=value;
			}
		}

		// get/set campaign item comments
		public string Comments
		{
			get
			{
				return m_CampItemComments;
			}
			set
			{
				m_CampItemComments=value;
			}
		}

		// get page groups
		public System.Collections.ArrayList PageGroups
		{
			get
			{
				// The list itself is returned, so items added through it skip the duplicate check
				// in AddPageGroup.
				return m_PageGroups;
			}
		}

		// get target groups
		public System.Collections.ArrayList TargetGroups
		{
			get
			{
				return m_TargetGroups;
			}
		}
		
		// virtual methods

		// validate database content as whole
		public override bool DBValidate()
		{
			// campaign item type must be specified
			if (m_CampItemType==MSCampConstants.CampUndefined)
				return false;
			// campaign item start/end dates must be specified
			else if (m_CampItemStart==MSCampConstants.CampDateUndefined ||
				     m_CampItemEnd==MSCampConstants.CampDateUndefined)
				return false;
			// campaign item start date should be earlier than end date
			else if (DateTime.Compare(m_CampItemStart, m_CampItemEnd)>0)
				return false;
			// campaign item name must be specified
			else if (m_CampItemName==null)
				return false;
			// exposure limit must be non-negative
			else if (m_ExposureLimit<0)
				return false;
			// parent campaign object must exist
			else if (m_Camp==null)
				return false;
			// if campaign is not defined
			else if ((m_Camp.CampaignId == MSCampConstants.CampUndefined) &&
				     (!m_Camp.DBValidate()))
				return false;
			// if creative is specified but contains invalid data
			else if ((m_Creative != null) &&
				     (m_Creative.CreativeId == MSCampConstants.CampUndefined) &&
				     (!m_Creative.DBValidate()))
				return false;
			// all page groups mapped during data construction must be valid
			else
			{
				// Every earlier branch returns on the first failure, so these loops run only when
				// the item's fields, campaign and creative have passed. A group that already has
				// an id is accepted as is; an unsaved one must pass its own DBValidate.
				foreach (MSCampPageGroup pg in m_PageGroups)
				{
					if ((pg.Id == MSCampConstants.CampUndefined) && (!pg.DBValidate()))
						return false;
				}
			}
			// all target groups mapped during data construction must be valid
			foreach (MSCampTargetGroup tg in m_TargetGroups)
			{
				if ((tg.Id == MSCampConstants.CampUndefined) && (!tg.DBValidate()))
					return false;
			}
			// if all the above passed
			return true;
		}

		// save specific campaign item data
		public override void SaveToDatabase()
		{
			// Validation first guarantees m_Camp is non-null before the ValidInSystem checks
			// dereference it. Each related entity must already be saved, because its database id
			// is sent either as a parameter or as a link row.
			if (!DBValidate())
				throw new MSCampException("Campaign Item data is not valid.");
			// related entities must be saved before the campaign item
			if ((m_Creative != null) && (!m_Creative.ValidInSystem))
				throw new MSCampException("Please save creative into database first.");
			if (!m_Camp.ValidInSystem)
				throw new MSCampException("Please save campaign into database first.");
			foreach (MSCampPageGroup pg in m_PageGroups)
			{
				if (!pg.ValidInSystem)
					throw new MSCampException("Please save page group into database first.");
			}
			foreach (MSCampTargetGroup tg in m_TargetGroups)
			{
				if (!tg.ValidInSystem)
					throw new MSCampException("Please save target group into database first.");
			}

			RefreshConnection();

			// create a command object
			SqlCommand sql = new SqlCommand();
            sql.Connection = m_Conn;
			sql.CommandType = CommandType.StoredProcedure;

			// either insert or update the campaign item
			if (m_ValidInSystem) 
				sql.CommandText = "sp_UpdateCampaignItem";
			else
				sql.CommandText = "sp_InsertCampaignItem";

			// load parameters
			
			// parameters valid only when campaign item not in system
			if (!m_ValidInSystem)
			{
				// Creative, type GUID and campaign are sent only on insert; sp_UpdateCampaignItem
				// receives none of them, so changing Creative or Campaign after the first save is
				// not written.
				SqlParameter parm1 = sql.Parameters.Add (
					           /* Name      */ "@creative_id",
					           /* Type      */ SqlDbType.Int);
				// Without a creative the item is inserted with a NULL creative id.
				if (m_Creative!=null)
					parm1.Value=m_Creative.CreativeId;
				else
					parm1.Value=System.DBNull.Value;
				SqlParameter parm2 = sql.Parameters.Add (
					           /* Name      */ "@guid_type",
					           /* Type      */ SqlDbType.UniqueIdentifier);
				// Same lookup as GuidType, so the item type must be 0 to 2 here too.
				parm2.Value=MSCampConstants.CampaignItemGuidType[m_CampItemType];

				SqlParameter parm3 = sql.Parameters.Add (
					           /* Name      */ "@campaign_id",
					           /* Type      */ SqlDbType.Int);
				parm3.Value=m_Camp.CampaignId;
			}

			// other parameters, applies to both inserts and updates
			SqlParameter parm4 = sql.Parameters.Add (
				           /* Name      */ "@date_start",
				           /* Type      */ SqlDbType.DateTime);
			parm4.Value=m_CampItemStart;

			SqlParameter parm5 = sql.Parameters.Add (
				           /* Name      */ "@date_end",
				           /* Type      */ SqlDbType.DateTime);
			parm5.Value=m_CampItemEnd;

			SqlParameter parm6 = sql.Parameters.Add (
				           /* Name      */ "@campitem_name",
				           /* Type      */ SqlDbType.NVarChar,
				           /* Length    */ 50);
			parm6.Value=m_CampItemName;

			SqlParameter parm7 = sql.Parameters.Add (
				           /* Name      */ "@campitem_active",
				           /* Type      */ SqlDbType.Bit);
			parm7.Value=m_CampItemActive;
				
			SqlParameter parm8 = sql.Parameters.Add (
				           /* Name      */ "@exposure_limit",
				           /* Type      */ SqlDbType.Int);
			parm8.Value=m_ExposureLimit;

			SqlParameter parm9 = sql.Parameters.Add (
				           /* Name      */ "@date_modified",
				           /* Type      */ SqlDbType.DateTime);
			// CampDateUndefined is DateTime.MinValue, which lies before SQL Server's datetime
			// range and cannot be sent as SqlDbType.DateTime, so an unset modified date goes as
			// NULL.
			if (m_CampItemModified!=MSCampConstants.CampDateUndefined)
				parm9.Value=m_CampItemModified;
			else
				parm9.Value=System.DBNull.Value;

			SqlParameter parm10 = sql.Parameters.Add (
				           /* Name      */ "@modified_by",
				           /* Type      */ SqlDbType.NVarChar,
				           /* Length    */ 100 );
            if (m_CampItemModifiedby!=null)
				parm10.Value=m_CampItemModifiedby;
			else
				parm10.Value=System.DBNull.Value;

            SqlParameter parm11 = sql.Parameters.Add (
                /* Name      */ "@campitem_comments",
                /* Type      */ SqlDbType.NVarChar,
                /* Length    */ 255 );
			if (m_CampItemComments!=null)
				parm11.Value=m_CampItemComments;
			else
				parm11.Value=System.DBNull.Value;

			// the campaign item id is passed in for updates and returned for inserts
			if (m_ValidInSystem)
			{
				// An update locates the row by @campitem_id; an insert receives the new id through
				// the output parameter @o_Campitem_id.
				SqlParameter parm12 = sql.Parameters.Add (
					           /* Name      */ "@campitem_id",
					           /* Type      */ SqlDbType.Int);
				parm12.Value=m_CampItemId;
			}
			else
			{
				SqlParameter parm13 = sql.Parameters.Add (
					           /* Name      */ "@o_Campitem_id",
					           /* Type      */ SqlDbType.Int);
				parm13.Direction=ParameterDirection.Output;
			}

			// execute the procedure
			sql.ExecuteNonQuery();

			// retrieve campaign item id and reset campaign item entity flag
			if (!m_ValidInSystem)
			{
				// The id must be known here because the link rows written below use it, whether
				// this save inserted or updated.
				m_CampItemId =
					System.Int32.Parse(sql.Parameters["@o_Campitem_id"].Value.ToString());
				m_ValidInSystem = true;
			}

			// re-populate page groups
			sql.CommandType = CommandType.Text;
			// Links are rebuilt from scratch on every save. All page_group_xref rows for the item
			// are deleted, then one row is added for each group in m_PageGroups. The same
			// SqlCommand is reused, so its type, text and parameters are reset at each stage.
			// Example: groups with ids 4 and 9 give one delete, then sp_InsertPageGroup twice,
			// with @pagegroup_id 4 and then 9; an empty list leaves the item with no links.
			sql.CommandText = "delete from [page_group_xref] where [i_campitem_id] = @campitem_id";
			sql.Parameters.Clear();
			sql.Parameters.Add("@campitem_id", SqlDbType.Int).Value = m_CampItemId;
			sql.ExecuteNonQuery();

			sql.CommandType = CommandType.StoredProcedure;
			sql.CommandText = "sp_InsertPageGroup";

			// set up parameters
			sql.Parameters.Clear();
			SqlParameter parm14 = sql.Parameters.Add (
				           /* Name      */ "@campitem_id",
				           /* Type      */ SqlDbType.Int);
			parm14.Value=m_CampItemId;

			SqlParameter parm15 = sql.Parameters.Add (
				           /* Name      */ "@pagegroup_id",
				           /* Type      */ SqlDbType.Int);
			// Only the group id changes between executions; @campitem_id stays bound to this item.
			foreach (MSCampPageGroup pg in m_PageGroups)
			{
				parm15.Value = pg.Id;
                sql.ExecuteNonQuery();
			}
			
			// re-populate target groups
			sql.CommandType = CommandType.Text;
			// Same delete-then-insert rebuild for target groups, through target_group_xref and
			// sp_InsertTargetGroup.
			sql.CommandText = "delete from [target_group_xref] where [i_campitem_id] = @campitem_id";
			sql.Parameters.Clear();
			sql.Parameters.Add("@campitem_id", SqlDbType.Int).Value = m_CampItemId;
			sql.ExecuteNonQuery();

			sql.CommandType = CommandType.StoredProcedure;
			sql.CommandText = "sp_InsertTargetGroup";
			// set up parameters
			sql.Parameters.Clear();
			SqlParameter parm16 = sql.Parameters.Add (
				           /* Name      */ "@campitem_id",
				           /* Type      */ SqlDbType.Int);
			parm16.Value=m_CampItemId;

			SqlParameter parm17 = sql.Parameters.Add (
				           /* Name      */ "@targroup_id",
				           /* Type      */ SqlDbType.Int);
			foreach (MSCampTargetGroup tg in m_TargetGroups)
			{
				parm17.Value = tg.Id;
				sql.ExecuteNonQuery();
			}

            sql.Dispose();
		}

		// member variables
		private int m_CampItemId				= MSCampConstants.CampUndefined;
		private MSCampCreative m_Creative		= null;
		/// <summary>
		/// Stays -1 until a concrete item type sets it, and DBValidate refuses -1.
		/// </summary>
		private int m_CampItemType				= MSCampConstants.CampUndefined;
		private string m_CampItemName			= null;
		private bool m_CampItemActive			= true;
		private int m_ExposureLimit				= 0;
		private System.DateTime m_CampItemStart	= MSCampConstants.CampDateUndefined;
		private System.DateTime m_CampItemEnd	= MSCampConstants.CampDateUndefined;
		private MSCampaign m_Camp				= null;
		private System.DateTime m_CampItemArchived	= MSCampConstants.CampDateUndefined;
		private System.DateTime m_CampItemExported	= MSCampConstants.CampDateUndefined;
		private System.DateTime m_CampItemModified	= MSCampConstants.CampDateUndefined;
		private string m_CampItemModifiedby			= null;
		private string m_CampItemComments			= null;
		// page group array and target group array
		private System.Collections.ArrayList m_PageGroups	= new ArrayList();
		private System.Collections.ArrayList m_TargetGroups	= new ArrayList();
	}
}
