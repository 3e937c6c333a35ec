/*
 * Models a target group: a name plus a map from expression ID to target action, saved to the
 * campaign database. SaveToDatabase validates the group, then inserts or updates the group row
 * through a stored procedure and keeps the generated ID on first insert. It then deletes every
 * target row of that group and re-inserts one row per map entry. The group row must be written
 * first because the target rows need its ID; the connection and the already-saved flag are
 * inherited.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.CommerceServer.Test.CampGen
{
	/// <summary>
	/// Summary description for MSCampTargetGroup.
	/// </summary>
	public class MSCampTargetGroup : MSCampEntity
	{
		private int m_TargetGroupId = MSCampConstants.CampUndefined;
		private string m_TargetGroupName = null;
		/// <summary>
		/// Keys and values are boxed ints, and each expression ID appears once with a single
		/// action.
		/// </summary>
		private Hashtable m_Targets = new Hashtable(); // expression id to target action

		public MSCampTargetGroup()
		{
		}

		public MSCampTargetGroup(string name)
			: this (name, null)
		{
		}

		/// <summary>
		/// A non-null targets table is kept by reference, not copied, so later AddTarget and
		/// DeleteTarget calls change the caller's table too.
		/// </summary>
		public MSCampTargetGroup(string name, Hashtable targets)
		{
			if (name != null)
				m_TargetGroupName = name;
			if (targets != null)
				m_Targets = targets;
		}

		/// <summary>
		/// Holds CampUndefined until the first successful insert assigns the database ID.
		/// </summary>
		public int Id
		{
			get
			{
				return m_TargetGroupId;
			}
		}

		public string Name
		{
			get { return m_TargetGroupName; }
			set	{ m_TargetGroupName = value; }
		}

		public void AddTarget (int exprId, int targetAction)
		{
			// An action outside the four allowed constants is dropped without error, so a bad
			// value leaves the map unchanged.
			if ((targetAction != MSCampConstants.TargetAction_Target) && (targetAction != MSCampConstants.TargetAction_Require) &&
				(targetAction != MSCampConstants.TargetAction_Exclude) && (targetAction != MSCampConstants.TargetAction_Sponsor))
				return; // invalid target action
			// The Hashtable indexer yields null for a missing key, so a new ID is added and an
			// existing one is overwritten. For example, AddTarget(7, Require) followed by
			// AddTarget(7, Exclude) leaves 7 mapped to Exclude.
			if (m_Targets[exprId] == null)
				m_Targets.Add (exprId, targetAction);
			else
				m_Targets[exprId] = targetAction;
		}

		public void DeleteTarget (int exprId)
		{
			m_Targets.Remove (exprId);
		}

		public Hashtable Targets
		{
			get { return m_Targets; }
		}

		public override bool DBValidate()
		{
			bool flagSucc = true;
			if (m_TargetGroupName == null)
				flagSucc = false;
			else if ((m_Targets == null) || (m_Targets.Count == 0))
				flagSucc = false;
			else
				flagSucc = true;
			return flagSucc;
		}

		public override void SaveToDatabase()
		{
			if (!DBValidate())
				throw new MSCampException ("Target Group data is not valid.");
			RefreshConnection();

			SqlCommand	comm = new SqlCommand();
			comm.Connection = m_Conn;
			comm.CommandType = CommandType.StoredProcedure;
			if (m_ValidInSystem)
				comm.CommandText = "sp_UpdateTargetGroupMain"; // update the object
			else
				comm.CommandText = "sp_InsertTargetGroupMain"; // add a new object

			// arguments for sp_InsertTargetGroupMain / sp_UpdateTargetGroupMain
			SqlParameter	arg1 = comm.Parameters.Add ("@u_targroup_name", SqlDbType.NVarChar, 50);
			arg1.Value = m_TargetGroupName;
			SqlParameter 	arg2;
			SqlParameter 	arg3;
			if (m_ValidInSystem)
			{
				arg2 = comm.Parameters.Add ("@i_targroup_id", SqlDbType.Int);
				arg2.Value = m_TargetGroupId;
			}
			else
			{
				arg3 = comm.Parameters.Add ("@o_targroup_id", SqlDbType.Int);
				arg3.Direction = ParameterDirection.Output;
			}

			comm.ExecuteNonQuery();
			if (!m_ValidInSystem)
			{
				// Setting the flag makes the next save take the update path with this ID.
				m_TargetGroupId = Int32.Parse (comm.Parameters["@o_targroup_id"].Value.ToString());
				m_ValidInSystem = true;
			}
			comm.Parameters.Clear();

			// regardless update or insert have to delete all related target in target table then insert them one by one.
			comm.CommandType = CommandType.Text;
			// Deleting and then re-inserting makes the stored targets match the map, including
			// targets that were removed. The steps share no transaction, so a failure in the loop
			// leaves only the targets inserted so far.
			comm.CommandText = "delete from [target] where [i_targroup_id] = @i_targroup_id";
			comm.Parameters.Add ("@i_targroup_id", SqlDbType.Int).Value = m_TargetGroupId;
			comm.ExecuteNonQuery();

			comm.CommandType = CommandType.StoredProcedure;
			comm.CommandText = "sp_InsertTargetMain";
			comm.Parameters.Clear();

			// arguments for sp_InsertTargetMain
			SqlParameter	arg4 = comm.Parameters.Add ("@o_target_id", SqlDbType.Int);
			arg4.Direction = ParameterDirection.Output;
			SqlParameter	arg5 = comm.Parameters.Add ("@i_targroup_id", SqlDbType.Int);
			SqlParameter	arg6 = comm.Parameters.Add ("@i_target_expr_id", SqlDbType.Int);
			SqlParameter	arg7 = comm.Parameters.Add ("@i_target_action", SqlDbType.Int);
			
			foreach (Object key in m_Targets.Keys)
			{
				// execute the query
				arg5.Value = m_TargetGroupId;
				arg6.Value = Int32.Parse (key.ToString()); // expression id as key
				arg7.Value = Int32.Parse (m_Targets[key].ToString()); // target action
				comm.ExecuteNonQuery();
			}
			comm.Dispose();
		}
	}
}
