/*
 * Creatives belong to a customer and carry a type, a size, a received date and a table of creative
 * properties keyed by property id. AddCPValue adds properties in memory and marks each one
 * unsaved. SaveToDatabase inserts or updates the creative row, then inserts only the properties
 * still marked unsaved and marks them saved. The customer must be saved first, and a creative must
 * be saved before any campaign item that uses it.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;

namespace Microsoft.CommerceServer.Test.CampGen
{
	public class MSCampCreative : MSCampEntity
	{
		// default constructor
		public MSCampCreative() {}

		// constructor
		public MSCampCreative(
			MSCustomer cust,
			int cType,
			int cSize) : this (
			cust,
			cType,
			cSize,
			System.DateTime.Today,
			null)
		{}

		// constructor
		public MSCampCreative (
			MSCustomer cust,
			int cType,
			int cSize,
			System.DateTime dateReceived,
			System.Collections.Hashtable cProperties)
		{
			// Sentinel arguments keep the defaults, and the three-argument constructor stamps
			// today as the received date and keeps the empty property table. A caller's table is
			// used by reference and must hold entries shaped like the ones AddCPValue builds,
			// because SaveToDatabase casts every value to Hashtable and reads its "ValidInSystem"
			// and "Text" keys.
			if (cust!=null)
				m_Cust = cust;
			if (cType!=MSCampConstants.CampUndefined)
				m_CreativeType = cType;
			if (cSize!=MSCampConstants.CampUndefined)
				m_CreativeSize = cSize;
			if (dateReceived != MSCampConstants.CampDateUndefined)
				m_DateReceived = dateReceived;
			if (cProperties!=null)
				m_CreativeProperties = cProperties;
		}

		public int CreativeId
		{
			get
			{
				return m_CreativeId;
			}
		}

		public MSCustomer Customer
		{
			get
			{
				return m_Cust;
			}
			set
			{
				m_Cust= value;
			}
		}

		public int CreativeType
		{
			get
			{
				return m_CreativeType;
			}
			set
			{
				m_CreativeType=value;
			}
		}

		public int CreativeSize
		{
			get
			{
				return m_CreativeSize;
			}
			set
			{
				m_CreativeSize=value;
			}
		}

		public System.DateTime DateReceived
		{
			get
			{
				return m_DateReceived;
			}
			set
			{
				m_DateReceived=value;
			}
		}

		// add a creative property to this object with text text
		public void AddCPValue(int cpId, string cpText)
		{
			
			// only add this entry if we have not done so already
			if (!m_CreativeProperties.ContainsKey(cpId))
			{
				// create the property value pair
				System.Collections.Hashtable cpEntry = new System.Collections.Hashtable();
				// Each entry records whether it has been written yet. An id already present is
				// left untouched, so AddCPValue(3, "a") followed by AddCPValue(3, "b") keeps "a".
				cpEntry.Add("ValidInSystem", false);
				cpEntry.Add("Text", cpText);
				// add it into the creative hashtable
				m_CreativeProperties.Add(cpId, cpEntry);
			}
		}

		// return the text of the creative property with the given id
		public string CPValue(int idx)
		{
			System.Collections.Hashtable cpEntry =
				(System.Collections.Hashtable)m_CreativeProperties[idx];
			// A missing id returns null, because the Hashtable indexer yields null for absent
			// keys.
			if (cpEntry==null)
				return null;
			else
				return cpEntry["Text"].ToString();
		}

		// return the hash table with all the creative properties
		public System.Collections.Hashtable CPValues
		{
			get
			{
				return m_CreativeProperties;
			}
		}

		/// <summary>
		/// The received date and the properties are not checked, and a customer that already has an
		/// id is accepted without rechecking.
		/// </summary>
		public override bool DBValidate()
		{
			// must have a customer entity
			if (m_Cust == null)
				return false;
			// if the customer entity has invalid contents and is not in system
			else if ((m_Cust.CustId == MSCampConstants.CampUndefined) && 
				     (!m_Cust.DBValidate() ))
				return false;
			// creative type must be specified
			else if (m_CreativeType == MSCampConstants.CampUndefined)
				return false;
			// creative size must be specified
			else if (m_CreativeSize == MSCampConstants.CampUndefined)
				return false;
			else
				return true;
		}

		// post these data into database
		public override void SaveToDatabase()
		{
			if (!DBValidate())
				throw new MSCampException("Creative data is not valid.");
			if (!m_Cust.ValidInSystem)
				throw new MSCampException("Please save customer into database first.");

			RefreshConnection();

			// load creative data, which should be valid
			SqlCommand sql = new SqlCommand();
            sql.Connection = m_Conn;
			sql.CommandType = CommandType.StoredProcedure;
			// An update sends only type, size and id; customer and received date are written only
			// on insert, so later changes to them are not stored.
			if (m_ValidInSystem)
                sql.CommandText = "sp_UpdateCreative";
			else
				sql.CommandText = "sp_InsertCreative";

			// load command parameters

			// either insert or update
			SqlParameter parm1 = sql.Parameters.Add (
				           /* Name      */ "@creative_type_id",
				           /* Type      */ SqlDbType.Int);
            parm1.Value=m_CreativeType;

			SqlParameter parm2 = sql.Parameters.Add (
				           /* Name      */ "@creative_size_id",
				           /* Type      */ SqlDbType.Int);
            parm2.Value=m_CreativeSize;

			
			// insert only
			if (!m_ValidInSystem)
			{
				SqlParameter parm3 = sql.Parameters.Add (
					           /* Name      */ "@customer_id",
					           /* Type      */ SqlDbType.Int);
				parm3.Value=m_Cust.CustId;

				SqlParameter parm4 = sql.Parameters.Add (
					           /* Name      */ "@creative_received",
					           /* Type      */ SqlDbType.DateTime);
				// DateTime.MinValue lies outside SQL Server's datetime range, so an unset received
				// date is sent as NULL.
				if (m_DateReceived!=MSCampConstants.CampDateUndefined)
					parm4.Value = m_DateReceived;
				else
					parm4.Value = System.DBNull.Value;
			}

			// update only
			if (m_ValidInSystem)
			{
				SqlParameter parm5 = sql.Parameters.Add (
					           /* Name      */ "@creative_id",
					           /* Type      */ SqlDbType.Int);
				parm5.Value=m_CreativeId;
			}
			else
			{
				SqlParameter parm6 = sql.Parameters.Add (
					           /* Name      */ "@o_CreativeId",
					           /* Type      */ SqlDbType.Int);
				parm6.Direction=ParameterDirection.Output;
			}

			// execute the procedure
			sql.ExecuteNonQuery();

			// retrieve creative id if it is new
			if (!m_ValidInSystem)
			{
				// The id must be set before the property loop, which binds it to @creative_id.
				m_CreativeId =
					System.Int32.Parse(sql.Parameters["@o_CreativeId"].Value.ToString());
				m_ValidInSystem = true;
			}

			// save all creative properties
			sql.CommandText = "sp_InsertCPValue";
			// load parameters
			sql.Parameters.Clear();
			// CommandType is still StoredProcedure from above; the parameters were cleared because
			// sp_InsertCPValue takes a different set.
			SqlParameter parm7 = sql.Parameters.Add (
				           /* Name      */ "@creative_id",
				           /* Type      */ SqlDbType.Int);
			parm7.Value=m_CreativeId;

			SqlParameter parm8 = sql.Parameters.Add (
				           /* Name      */ "@cp_id",
				           /* Type      */ SqlDbType.Int);
			SqlParameter parm9 = sql.Parameters.Add (
				           /* Name      */ "@cpv_value",
				           /* Type      */ SqlDbType.NText);
			System.Collections.Hashtable cpElement;
			// Runs after both inserts and updates. The per-entry flag makes repeat saves skip
			// properties already written. Example: after one save, adding property 5 and saving
			// again inserts only property 5.
			foreach (object key in m_CreativeProperties.Keys)
			{
				// get the hash table containing cp_id and cpText only
				cpElement = 
					(System.Collections.Hashtable) m_CreativeProperties[key];
				// if we have not added this creative property
				if (! bool.Parse(cpElement["ValidInSystem"].ToString()))
				{
					// set up insert parameters
					parm8.Value = int.Parse(key.ToString());
					// The key is turned back into an int through its string form for @cp_id.
					parm9.Value = cpElement["Text"].ToString();
					// insert this creative property
					sql.ExecuteNonQuery();
					// mark it as saved
					cpElement["ValidInSystem"]=true;
				}
			}

            sql.Dispose();
		}

		// private member variables
		private int m_CreativeId						= MSCampConstants.CampUndefined;
		private MSCustomer m_Cust						= null;
		private int m_CreativeType						= MSCampConstants.CampUndefined;
		private int m_CreativeSize						= MSCampConstants.CampUndefined;
		private System.DateTime m_DateReceived					= MSCampConstants.CampDateUndefined;
		
		// creative properties, indexed by cp_id
		private System.Collections.Hashtable m_CreativeProperties =
			new System.Collections.Hashtable();
	}
}
