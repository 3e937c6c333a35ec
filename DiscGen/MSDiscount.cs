/*
 * Models one discount campaign item: a condition, an award, offer settings and a list of eligible
 * expression ids. The constructors chain into one full constructor, which fills base item fields
 * with defaults and keeps each discount field's default when its argument is null or
 * CampUndefined. SaveToDatabase saves the base item, checks the data with DBValidate, then runs an
 * insert or update procedure. It then calls a second procedure for condition and award type codes
 * and rewrites the eligibility rows. The id returned by the first insert makes later saves take
 * the update path.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.CommerceServer.Test.CampGen;

namespace Microsoft.CommerceServer.Test.DiscGen
{
	public class MSDiscount : MSCampaignItem
	{
    #region member variables
    // All discount attributes are defined as member variables
    private MSCondition m_Condition;
		private MSAward m_Award;
		/// <summary>
		/// Stays CampUndefined until the first save inserts the row and reads the new id back;
		/// SaveToDatabase uses it to choose between insert and update.
		/// </summary>
		private int m_DiscId = MSCampConstants.CampUndefined;
		private string m_DiscDescription = null;
    private bool m_DiscForDisplay = true;
    /// <summary>
    /// Starts at 0; the constructor chains pass CampUndefined for the template, which leaves this
    /// default in place.
    /// </summary>
    private int m_DiscTemplate = 0;
		private int m_Rank = MSCampConstants.CampUndefined;
		private int m_Limit = MSCampConstants.CampUndefined;
		private bool m_ClickRequired = false;
		private bool m_Disjoint = true;
		private int m_OfferType = MSDiscConstants.OfferType_Dollar;
		/// <summary>
		/// When left CampUndefined, the offer value is sent as a database null; DBValidate does not
		/// require it.
		/// </summary>
		private double m_OfferValue = MSCampConstants.CampUndefined;
		private bool m_OrderLevelDisc = false;
		private string m_SpecialOffer = null;
		// Whether this discount's condition can be a condition in other discount
		private bool m_CondAsCond = false;
		//Whether this discount's condition can be an award in anther discount
		private bool m_CondAsAward = false;
    //Whether this discount's Award can be a condition in another discount
		private bool m_AwardAsCond = false;
    //Whether this discount's Award can be an award in another discount
		private bool m_AwardAsAward = false;
    // Whether this discount's condition can be used 
    // to determine another discount's eligibility with the
    // expression type as the key
    private ArrayList m_Eligibles = new ArrayList(); 

    #endregion

    public MSDiscount() {}
    
    /// <summary>
    /// Shortest form: not order level and no special offer. The other settings come from the
    /// chained constructors.
    /// </summary>
    public MSDiscount(  MSCampCreative creative,
                        String ciName,
                        MSCampaign camp,
                        String desc,
                        int rank,
                        MSCondition condition,
                        MSAward award,
                        int offerType,
                        double offerValue )
      : this( creative,
              ciName,
              camp,
              desc,
              rank,
              condition,
              award,
              offerType,
              offerValue,
              false,
              null )
    {}
    
    /// <summary>
    /// Adds no limit, a true disjoint flag and all four reuse flags off.
    /// </summary>
    public MSDiscount(  MSCampCreative creative,
                        String ciName,
                        MSCampaign camp,
                        String desc,
                        int rank,
                        MSCondition condition,
                        MSAward award,
                        int offerType,
                        double offerValue,
                        bool orderLevel,
                        String specialOffer)
      : this( creative, 
              ciName,
              camp,
              desc, 
              rank,
              MSCampConstants.CampUndefined, 
              true,
              condition, 
              award, 
              offerType,
              offerValue, 
              orderLevel,
              specialOffer, 
              false, 
              false, 
              false, 
              false)
    {}
    
    /// <summary>
    /// Fills base item defaults: active, exposure limit 0, running from today to three months
    /// later, undefined archive, export and modify dates, and no modifier, comments or groups. Also
    /// sets shown for display, undefined template, click not required and no eligibility list.
    /// </summary>
    public MSDiscount(  MSCampCreative creative,
                        String ciName,
                        MSCampaign camp,
                        String desc,
                        int rank,
                        int limit,
                        bool disjoint,
                        MSCondition condition,
                        MSAward award,
                        int offerType,
                        double offerValue,
                        bool orderLevel,
                        String specialOffer, 
                        bool CC, 
                        bool CA, 
                        bool AC, 
                        bool AA)
      : this( creative,
              ciName,
              true,
              0,
              DateTime.Today, 
              DateTime.Today.AddMonths( 3 ),
              camp,
              MSCampConstants.CampDateUndefined,
              MSCampConstants.CampDateUndefined,
              MSCampConstants.CampDateUndefined,
              null, 
              null,
              null, 
              null, 
              desc, 
              true,
              MSCampConstants.CampUndefined,
              rank, 
              limit, 
              false, 
              disjoint,
              condition, 
              award,
              offerType, 
              offerValue, 
              orderLevel,
              specialOffer, 
              CC, 
              CA, 
              AC, 
              AA, 
              null)
    {}

    /// <summary>
    /// Passes the discount item type to the base class. Int and double arguments equal to
    /// CampUndefined and null references keep the field defaults; for example, an offerType of
    /// CampUndefined keeps the dollar type. Bool arguments are always copied.
    /// </summary>
    public MSDiscount ( MSCampCreative creative,
                        String ciName, 
                        bool ciActive,
                        int exposureLimit,
                        DateTime ciStart,
                        DateTime ciEnd,
                        MSCampaign camp,
                        DateTime ciArchived,
                        DateTime ciExported,
                        DateTime ciModified,
                        String ciModifiedby,
                        String ciComments,
                        ArrayList pgs,
                        ArrayList tgs,
                        String desc,
                        bool forDisplay,
                        int template,
                        int rank,
                        int limit,
                        bool clickReq,
                        bool disjoint,
                        MSCondition condition,
                        MSAward award,
                        int offerType,
                        double offerValue,
                        bool orderLevel,
                        String specialOffer, 
                        bool CC, 
                        bool CA, 
                        bool AC, 
                        bool AA,
                        ArrayList eligible) 
      : base( creative,
              MSCampConstants.CampaignItemType_Discount,
              ciName,
              ciActive,
              exposureLimit,
              ciStart,
              ciEnd,
              camp,
              ciArchived,
              ciExported,
              ciModified,
              ciModifiedby,
              ciComments,
              pgs,
              tgs )
		{
			
      if ( desc != null )
				m_DiscDescription = desc;
      
      m_DiscForDisplay = forDisplay;

      if( template != MSCampConstants.CampUndefined )
        m_DiscTemplate = template;

		  if( rank != MSCampConstants.CampUndefined  )
				m_Rank = rank;

			if( limit != MSCampConstants.CampUndefined )
        m_Limit = limit;
			
      m_ClickRequired = clickReq;
			m_Disjoint = disjoint;
      
      // Condition and award are kept by reference, so later changes to those objects change what
      // is saved.
      if ( condition != null )
				m_Condition = condition;
			
      if ( award != null )
				m_Award = award;
			
      if ( offerType != MSCampConstants.CampUndefined )
        m_OfferType = offerType;
			
      if( offerValue != MSCampConstants.CampUndefined )
        m_OfferValue = offerValue;

			m_OrderLevelDisc = orderLevel;

			if( specialOffer != null )
				m_SpecialOffer = specialOffer;

			m_CondAsCond = CC;
			m_CondAsAward = CA;
			m_AwardAsCond = AC;
			m_AwardAsAward = AA;

      
      // Keeps the caller's list object itself, not a copy. Later changes by the caller show up
      // here, and its entries are not checked for duplicates.
      if ( eligible != null )
        m_Eligibles = eligible;
		}

		#region Getter and Setters
    /// <summary>
    /// Read only; SaveToDatabase sets it from the output parameter of the insert procedure.
    /// </summary>
    public int Id
		{
			get{ return m_DiscId;	}
		}
    public string Description
		{
			get{return m_DiscDescription;}
			set{m_DiscDescription = value;}
		}
		public bool ForDisplay
		{
			get{return m_DiscForDisplay;}
			set{m_DiscForDisplay = value;}
		}
		public int Template
		{
			get{return m_DiscTemplate;}
			set{m_DiscTemplate = value;}
		}
		public int Rank
		{
			get{return m_Rank;	}
			set{m_Rank = value;	}
		}
		public int Limit
		{
			get{return m_Limit;}
			set{m_Limit = value;	}
		}
		public bool ClickRequired
		{
			get{return m_ClickRequired;	}
			set{m_ClickRequired = value;}
		}
		public bool Disjoint
		{
			get{return m_Disjoint;	}
			set{m_Disjoint = value;	}
		}
    public MSCondition Condition
		{
			get{return m_Condition;}
			set{m_Condition = value;}
		} 
    public MSAward Award
		{
			get{return m_Award;}
			set{	m_Award = value; }
		}
    public int OfferType
		{
			get{return m_OfferType;	}
			set{m_OfferType = value;}
		}
    public double OfferValue
		{
      get{return m_OfferValue;}
			set{ m_OfferValue = value; }
		}
		/// <summary>
		/// Reads the special offer text. Setting null only clears the order-level flag and keeps
		/// any earlier text; a non-null value turns the flag on and stores the text.
		/// </summary>
		public string OrderLevelDiscount
		{
			get{return m_SpecialOffer;	}
			set{
			  if( value == null )
          m_OrderLevelDisc = false;
        else
        {
          m_OrderLevelDisc = true;
				  m_SpecialOffer = value;
        }
      }
		}
		public bool CondAsCond
		{
			get{return m_CondAsCond;	}
			set{ m_CondAsCond = value; }
		}
		public bool CondAsAward
		{
			get{return m_CondAsAward;	}
			set{	m_CondAsAward = value; }
		}
		public bool AwardAsCond
		{
			get{return m_AwardAsCond;}
			set{m_AwardAsCond = value;}
		}
		public bool AwardAsAward
		{
			get{return m_AwardAsAward;}
			set{ m_AwardAsAward = value;}
		}

		// allEligible is managed through AddEligibleExpr() and 
    // RemoveEligibleExpr()
		public ArrayList AllEligible
		{
			// Returns the live list, so additions made through it skip the duplicate check in
			// AddEligibleExpr.
			get{return m_Eligibles;}
		}

    #region Helper functions to manage eligibility
    public void AddEligibleExpr( int exprId )
    {
      // Contains compares boxed ints by value, so adding 7 twice leaves one entry.
      if( !m_Eligibles.Contains( exprId ) )
		    m_Eligibles.Add( exprId );
    }
    public void RemoveEligibleExpr( int exprId )
    {
		  // Removes the first matching entry and does nothing when the id is absent.
		  m_Eligibles.Remove( exprId );
    }

    #endregion

		#endregion
		
    #region Other methods
    /// <summary>
    /// Checks the base item first, then that condition and award exist and validate, and that rank,
    /// description and template are set. The offer type must be dollar or percentage, and an
    /// order-level discount must have a special offer. Limit and offer value may stay undefined.
    /// </summary>
    public override bool DBValidate()
    {
      if( !base.DBValidate() )
        return false;
      
      if( m_Condition == null || m_Award == null )
        return false;
      
      if( !m_Condition.DBValidate() || !m_Award.DBValidate() )
        return false;
      
      if( m_Rank == MSCampConstants.CampUndefined )
        return false;
      
      if(m_DiscDescription == null)
        return false;
      
      if( m_DiscTemplate == MSCampConstants.CampUndefined )
        return false;
      
			if( m_OfferType != MSDiscConstants.OfferType_Dollar
          && m_OfferType != MSDiscConstants.OfferType_Percentage)
				return false;
      
			if( m_OrderLevelDisc )
      {
				if( m_SpecialOffer == null )
					return false;
      }
      return true;
    }
    
    /// <summary>
    /// Writes the discount in four steps on one command. It runs the main insert or update
    /// procedure, then a second procedure for condition and award type codes keyed by discount id.
    /// Finally it deletes the old eligibility rows and inserts one row per eligible expression.
    /// </summary>
    public override void SaveToDatabase()
		{
      // The base save first calls this override of DBValidate, so an invalid discount throws
      // there, before the base item is written.
      base.SaveToDatabase();
			if (! DBValidate() )  
        throw new MSCampException("Discount data is not valid.");

      // An undefined id means the discount was never inserted, so the insert procedures run;
      // otherwise the update ones do.
      if( m_DiscId == MSCampConstants.CampUndefined ) 
        m_ValidInSystem = false;
			else
				m_ValidInSystem = true;
			// RefreshConnection runs before m_Conn is attached to the command. The same command
			// object is reused for every statement below.
			RefreshConnection();
			SqlCommand cmd = new SqlCommand();
			cmd.Connection = m_Conn;

			cmd.CommandType = CommandType.StoredProcedure;

      //Commit the common elements among discount to db
      if( m_ValidInSystem )      
        cmd.CommandText = "sp_UpdateDiscount2";
      else
        cmd.CommandText = "sp_InsertDiscount2";
      
      // insert stored procedure arguments
      SqlParameter _camp_item = cmd.Parameters.Add(
                                    "@i_campitem_id",
			                              SqlDbType.Int );
      _camp_item.Value = CampItemId;

      SqlParameter _disc_disp = cmd.Parameters.Add(
                                    "@b_disc_expression_used_for_display",
                                    SqlDbType.Bit );
      _disc_disp.Value = m_DiscForDisplay;
			
      SqlParameter _disc_temp = cmd.Parameters.Add(
                                    "@i_disc_template",
                                    SqlDbType.Int );
      _disc_temp.Value = m_DiscTemplate;
			
      SqlParameter _disc_rank = cmd.Parameters.Add(
                                    "@i_disc_rank",
                                    SqlDbType.Int );
      _disc_rank.Value = m_Rank;

      SqlParameter _disc_limit = cmd.Parameters.Add(
                                     "@i_disc_limit",
                                     SqlDbType.Int );
      // Optional values held as CampUndefined go to the database as nulls. The same applies to the
      // condition expression, award expression and offer value.
      if( m_Limit != MSCampConstants.CampUndefined )
        _disc_limit.Value = m_Limit;
      else
        _disc_limit.Value = System.DBNull.Value;
			
      SqlParameter _disc_click_reqd = cmd.Parameters.Add(
                                          "@b_disc_click_required",
                                          SqlDbType.Bit );
      _disc_click_reqd.Value = m_ClickRequired;
			
      SqlParameter _disc_disj = cmd.Parameters.Add(
                                    "@b_disc_disjoint_cond_award",
                                    SqlDbType.Bit );
      _disc_disj.Value = m_Disjoint;
			
      SqlParameter _disc_cond_expr = cmd.Parameters.Add(
                                         "@i_disc_cond_expr",
                                         SqlDbType.Int );
      if( m_Condition.Expression != MSCampConstants.CampUndefined )
        _disc_cond_expr.Value = m_Condition.Expression;
      else
        _disc_cond_expr.Value = System.DBNull.Value;

      SqlParameter _disc_cond_basis = cmd.Parameters.Add(
                                          "@i_disc_cond_basis",
                                          SqlDbType.Int );
      SqlParameter _disc_cond_quantity = cmd.Parameters.Add(
                                             "@i_disc_qty_cond_min",
                                             SqlDbType.Int );
      SqlParameter _disc_cond_money = cmd.Parameters.Add(
                                          "@mny_disc_cond_min",
                                          SqlDbType.Float );
			// Exactly one of the two minimum amount parameters gets a value. For example, a money
			// condition of 50.0 sends basis 1, money 50.0 and a null quantity.
			if( m_Condition.BasedOnQuatity )
			{
        _disc_cond_basis.Value = MSDiscConstants.ConditionBasis_Quatity;
				_disc_cond_quantity.Value = m_Condition.Quatity;
				_disc_cond_money.Value = System.DBNull.Value;
			}
			else
			{
        _disc_cond_basis.Value = MSDiscConstants.ConditionBasis_Money;
				_disc_cond_money.Value = m_Condition.Money;
				_disc_cond_quantity.Value = System.DBNull.Value;
			}

			
      SqlParameter _disc_award_expr = cmd.Parameters.Add(
                                          "@i_disc_award_expr",
                                          SqlDbType.Int );
      if( m_Award.Expression != MSCampConstants.CampUndefined )
        _disc_award_expr.Value = m_Award.Expression;
      else
        _disc_award_expr.Value = System.DBNull.Value;
						
      SqlParameter _disc_award_max = cmd.Parameters.Add(
                                         "@i_disc_award_max",
                                         SqlDbType.Int );
      // Sent without a null check because DBValidate has already required the award max to be set.
      _disc_award_max.Value = m_Award.Max;

      SqlParameter _disc_offer_type = cmd.Parameters.Add(
                                          "@i_disc_offer_type",
                                          SqlDbType.Int );
      _disc_offer_type.Value = m_OfferType;

      SqlParameter _disc_offer_val = cmd.Parameters.Add(
                                         "@mny_disc_offer_value",
                                         SqlDbType.Float );
      if( m_OfferValue != MSCampConstants.CampUndefined )
        _disc_offer_val.Value = m_OfferValue;
      else
        _disc_offer_val.Value = System.DBNull.Value;
			
      SqlParameter _disc_level = cmd.Parameters.Add(
                                     "@b_disc_order_level_discount",
                                     SqlDbType.Bit );
      _disc_level.Value = m_OrderLevelDisc;

			SqlParameter _disc_spl_offer = cmd.Parameters.Add(
                                         "@u_disc_special_offer_type",
                                         SqlDbType.NVarChar,
                                         25);
			if( m_SpecialOffer != null)
				_disc_spl_offer.Value = m_SpecialOffer;
			else 
				_disc_spl_offer.Value = System.DBNull.Value;
      
      SqlParameter _disc_desc = cmd.Parameters.Add(
                                    "@u_disc_description",
                                    SqlDbType.NVarChar,
                                    255);
      // Never null here, because DBValidate rejects a missing description.
      _disc_desc.Value = m_DiscDescription;
			
      SqlParameter _disc_cond_cond = cmd.Parameters.Add(
                                         "@b_reuse_cond_as_cond",
                                         SqlDbType.Bit );
      _disc_cond_cond.Value = m_CondAsCond;
			
      SqlParameter _disc_cond_award = cmd.Parameters.Add(
                                          "@b_reuse_cond_as_award",
                                          SqlDbType.Bit );
      _disc_cond_award.Value = m_CondAsAward;
			
      SqlParameter _disc_award_cond = cmd.Parameters.Add(
                                          "@b_reuse_award_as_cond",
                                          SqlDbType.Bit );
      _disc_award_cond.Value = m_AwardAsCond;
			
      SqlParameter _disc_award_award = cmd.Parameters.Add(
                                           "@b_reuse_award_as_award",
                                           SqlDbType.Bit );
      _disc_award_award.Value = m_AwardAsAward;
			
      SqlParameter _disc_id;
			//To get inserted discount we have to declare this param
			if( !m_ValidInSystem )
			{
				// Only the insert procedure gets the output parameter that returns the new
				// discount id.
				_disc_id = cmd.Parameters.Add("@o_disc_id",SqlDbType.Int);
				_disc_id.Direction = ParameterDirection.Output;
			}
			
      // On an insert, the id is then read by turning the output value into text and parsing it, so
      // a null id from the procedure makes Int32.Parse throw.
      cmd.ExecuteNonQuery();

			//Retrieve discount ID (in case of inserting a new one) and set it to member variable
			if( !m_ValidInSystem)
				m_DiscId = Int32.Parse( cmd.Parameters["@o_disc_id"].Value.ToString() );

      //Commit the specific elements of discount to db
      if( m_ValidInSystem )      
        cmd.CommandText = "sp_UpdateDiscountMisc";
      else
      {
        // Marks the discount as stored once its id is known, so a later save takes the update
        // path.
        cmd.CommandText = "sp_InsertDiscountMisc";
        m_ValidInSystem = true;
      }

			// Clearing after the command text is chosen drops the first procedure's parameters,
			// since the second takes only the id and the two type codes.
			cmd.Parameters.Clear();
      SqlParameter _id = cmd.Parameters.Add(
                             "@i_disc_id",
                             SqlDbType.Int );
      _id.Value = m_DiscId;

			SqlParameter _cond_type = cmd.Parameters.Add(
                                    "@i_disc_cond_type",
                                    SqlDbType.Int );
			// Buy anything takes precedence: a quantity condition with quantity 0 and no
			// expression is sent as type 3 here, even though the first procedure received basis 2.
			if(m_Condition.IsBuyAnything)
				_cond_type.Value = 3;
			else if( m_Condition.BasedOnQuatity )
				_cond_type.Value = MSDiscConstants.ConditionBasis_Quatity;
			else
				_cond_type.Value = MSDiscConstants.ConditionBasis_Money;
			
      SqlParameter _award_type = cmd.Parameters.Add(
                                     "@i_disc_award_type",
                                     SqlDbType.Int );
      // Each else binds to the nearest if. An order-level discount sends 3 for a special offer of
      // exactly Shipping_Discount (a case-sensitive comparison) and 0 otherwise. Other discounts
      // send the offer type, 1 for dollar or 2 for percentage. m_SpecialOffer is set here because
      // DBValidate requires it for order-level discounts.
      if( m_OrderLevelDisc )
        if( m_SpecialOffer.Equals("Shipping_Discount") )
			    _award_type.Value = 3;
        else
          _award_type.Value = 0;
      else
				_award_type.Value = m_OfferType;
			
      cmd.ExecuteNonQuery();
			
			// Delete from the eligibility table
			cmd.CommandType = CommandType.Text;
			// All existing eligibility rows for this discount are deleted first, so the inserts
			// below replace the stored list rather than add to it; an empty list leaves no rows.
			cmd.CommandText = "delete from [order_discount_expression] where [i_disc_id] = @i_disc_id";
			cmd.Parameters.Clear();
			cmd.Parameters.Add( "@i_disc_id", SqlDbType.Int ).Value = m_DiscId;
			cmd.ExecuteNonQuery();
			
			//Commit eligibility list
			cmd.CommandType = CommandType.Text;
			cmd.Parameters.Clear();
			cmd.CommandText = "insert into [order_discount_expression] (i_disc_id, i_discexpr_expr) values (@i_disc_id, @i_discexpr_expr)";
			
      SqlParameter p_disc_id = cmd.Parameters.Add(
                                   "@i_disc_id",
                                   SqlDbType.Int );
			p_disc_id.Value = m_DiscId;
			
      SqlParameter p_eligible_expr = cmd.Parameters.Add(
                                         "@i_discexpr_expr",
                                         SqlDbType.Int );
			
      // Each entry is turned into text and parsed back, so every element must print as an integer.
      // One row is inserted per entry, reusing the same two parameter objects with a new value
      // each time.
      foreach( object expr in m_Eligibles )
			{
				p_eligible_expr.Value = Int32.Parse( expr.ToString() );
				cmd.ExecuteNonQuery();
			}
      cmd.Dispose();
		}
    #endregion
	}
}
