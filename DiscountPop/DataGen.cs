/*
 * Generates random sample campaign data (advertiser customers, campaigns, creatives, page groups,
 * target groups and discounts with conditions and awards) and can save each item to the campaign
 * database, write it all out as a SQL script, or both. The constructor records the counts and
 * options and sizes the in-memory arrays. Run then opens a status window, initializes the campaign
 * and expression-store resources and optionally clears old data. It builds the entities in
 * dependency order into the shared arrays, and last calls WriteSqlFile, which replays those arrays
 * as T-SQL. Run must be the caller of WriteSqlFile, because the arrays are empty until Run fills
 * them.
 */
namespace DiscountPop {
	using System;

	using System.Globalization;
	using System.IO;
	using Microsoft.CommerceServer.Test.CampGen;
	using Microsoft.CommerceServer.Test.DiscGen;

	using System.Collections;

	/// <summary>
	/// Class which uses the Data generation routines in Microsoft.CommerceServer.Test.CampGen to populate
	/// a Comerce Server Database with campaign database entities 
	/// </summary>
	
	internal class DataGen {
		// sample database
		MSCustomer[] customers;

		/// <summary>
		/// In-memory copies of every generated entity; Run fills them by index and WriteSqlFile
		/// reads them back the same way, so each array's length must equal its matching count
		/// field.
		/// </summary>
		MSCampaign[] campaigns;
		MSCampCreative[] creatives;
		MSDiscount[] discounts;
		MSCampPageGroup[] pagegroups;
		MSCampTargetGroup[] targetgroups;

		// default size for sample data
		String campConnStr = "User ID=sa;Password=<password>;Initial Catalog='Retail_commerce';Data Source=dbserver.example;";
		/// <summary>
		/// Connection to the expression store that supplies product and target expression ids; the
		/// constructor replaces it only when given a non-null value, as it does campConnStr.
		/// </summary>
		String esConnStr = "User ID=sa;Password=<password>;Initial Catalog='Retail_commerce';Data Source=dbserver.example;";
		

		/// <summary>
		/// Defaults only: the constructor overwrites all of these counts, with numOfCreative forced
		/// to the discount count.
		/// </summary>
		int numOfCustomer = 2;
		int numOfCampaign = 7;
		int numOfCreative = 164;
		int numOfDiscount = 164;
		
		int numOfPageGroup = 6;
		int numOfTargetGroup = 11;

		/// <summary>
		/// Caps on how many expression ids are drawn from; Run lowers each to the number of ids the
		/// expression store returns, so 20 with only 8 ids available becomes 8.
		/// </summary>
		int numOfTargetExpr = 20;
		int numOfProductExpr = 15;

		/// <summary>
		/// The constructor never sets this; Run draws rnd.Next(0, 3), which is 0 to 2, and adds one
		/// more, so each target group gets one to three targets.
		/// </summary>
		int maxNumOfExprPerTG = 3;

		// creative
		String imageUrl = "image.jpg";
		/// <summary>
		/// Both values are attached to every generated creative as property values.
		/// </summary>
		String redirUrl = "default.asp";
		
		// discount
		int maxNumofPageGroupPerDiscount = 5;
		int maxNumofTargetGroupPerDiscount = 4;
		int maxNumofTargetExprPerDiscount = 4;
		/// <summary>
		/// Rank comes from rnd.Next(minDiscRank, maxDiscRank + 1), so the full range 1 to 100 is
		/// possible; the limit is drawn the same way, giving 0 to 10.
		/// </summary>
		int minDiscRank = 1;
		int maxDiscRank = 100;
		int maxDiscLimit = 10;
		/// <summary>
		/// These two are passed to rnd.Next unchanged, whose upper bound is exclusive, so a
		/// quantity condition reaches at most 9 and an award max at most 4; money and offer values
		/// are NextDouble scaled into the range 0 up to but not including 100.
		/// </summary>
		int maxQtyAmount = 10;
		double maxMnyAmount = 100.0;
		int maxAwardMax = 5;
		double maxOfferAmount = 100.0;

		/// <summary>
		/// Each percentage is tested as rnd.Next(0, 100) &lt; percent, so 10 makes the flag true on
		/// about one draw in ten; only order-level, quantity, dollar and shipping percentages come
		/// from the constructor, and the rest keep these values.
		/// </summary>
		int percentDisjointTrue = 10;
		int percentOrderLevelDisc = 10;
		int percentQtyCondition = 70;
		int percentDollarAward = 50;
		int percentShippingDisc = 50;
		int percentCCTrue = 10;
		int percentCATrue = 10;
		int percentACTrue = 10;
		int percentAATrue = 10;
		
		// output defaults - the output columns to write to a sql file

		String sqlFileName = null;
		/// <summary>
		/// When popDatabase is false, nothing is saved row by row and the entities exist only in
		/// memory and in the script, if one is written; cleanUpDatabase still clears the live
		/// database in Run regardless.
		/// </summary>
		bool popDatabase = true;
		bool cleanUpDatabase = false;
		/// <summary>
		/// Status window shown only for the duration of Run; the finally block there closes it.
		/// </summary>
		DiscGenStatus statusWin = null;

		/// <summary>
		/// Expression ids fetched from the expression store in Run; entries are converted with
		/// ToString and Int32.Parse wherever they are used.
		/// </summary>
		private ArrayList productExprIds = null;
		private ArrayList targetExprIds = null;


		/// <summary>
		/// Constructor - populates internal data with values
		/// </summary>
		internal DataGen(String campConn, String esConn, int numOfCust, int numOfCamp, int numOfDisc, int numOfPG, int numOfTG, 
			int maxNumTExpr, int maxNumPExpr, int maxPGPerDisc, int maxTGPerDisc, int maxTExprPerDisc, 
			int perOL, int perQC, int perDA, int perSD, String fileName, bool pop, bool cleanUp)	
		{	
			/*****************************
			 * Load Environment
			 *****************************/
			
			if (fileName != null) sqlFileName =	fileName;
			// A null argument keeps the field default; for fileName that default is null, which
			// later means no SQL script is written.
			if (campConn != null) campConnStr = campConn;
			if (esConn != null) esConnStr = esConn;

			/*****************************
			* Load User Input Data
			****************************/
			
			numOfCustomer = numOfCust;
			numOfCampaign = numOfCamp;
			numOfDiscount = numOfDisc;
			// One creative is made per discount, so the creative count always follows the discount
			// count.
			numOfCreative = numOfDisc;
			numOfPageGroup = numOfPG;
			numOfTargetGroup = numOfTG;

			// These are caps, not exact counts; Run clamps them to the number of ids available.
			numOfProductExpr = maxNumPExpr;
			numOfTargetExpr = maxNumTExpr;		

			maxNumofPageGroupPerDiscount = maxPGPerDisc;
			maxNumofTargetGroupPerDiscount = maxTGPerDisc;
			maxNumofTargetExprPerDiscount = maxTExprPerDisc;

			percentOrderLevelDisc = perOL;
			percentQtyCondition = perQC;
			percentDollarAward = perDA;
			percentShippingDisc = perSD;
	
			popDatabase = pop;
			cleanUpDatabase = cleanUp;

			/*****************************
			 * create to internal database
			 *****************************/

			customers = new MSCustomer[numOfCustomer];
			// Arrays are sized here from the final counts; a negative count would throw here,
			// before any database work.
			campaigns = new MSCampaign[numOfCampaign];
			discounts = new MSDiscount[numOfDiscount];
			creatives = new MSCampCreative[numOfCreative];
			pagegroups = new MSCampPageGroup[numOfPageGroup];
			targetgroups = new MSCampTargetGroup[numOfTargetGroup];

			// Replaced in Run by the lists the expression store returns.
			productExprIds = new ArrayList();
			targetExprIds = new ArrayList();
		} // DataGen


		/*
		 *		WriteSqlFile stuff
		 */

		private String Wrap( String s )		
		{
			// Null becomes the SQL literal NULL; otherwise quotes are doubled inside a Unicode
			// literal, so O'Neil becomes N'O''Neil'.
			if ( s == null ) {
				return "NULL";
			} else {
				return "N'"+ s.Replace("'", "''") + "'";
			}
		}
		
		private String Wrap( System.DateTime d ) 
		{
			System.DateTime dWrap = d;
			// An undefined date is written as today; the value comes from DateTime.ToString in the
			// invariant culture, month first, as SQL CONVERT with style 101 parses it.
			if ( d == MSCampConstants.CampDateUndefined )
				dWrap = DateTime.Today;
			return "CONVERT(DATETIME, '"+ dWrap.ToString(CultureInfo.InvariantCulture) + "', 101)";
		}
		
		private String Wrap( int i ) 
		{
			// The CampUndefined sentinel maps to NULL, so unset ids and counts leave the column
			// NULL instead of writing the sentinel number.
			if ( i == MSCampConstants.CampUndefined )
				return "NULL";
			return i.ToString();
		}
		
		private String Wrap( double d ) {
			// Same sentinel test as the int overload, applied after the value is converted to
			// double.
			if ( d == MSCampConstants.CampUndefined )
				return "NULL";
			return d.ToString(CultureInfo.InvariantCulture);
		}
		
		private String Wrap( bool b ) {
			// SQL bit columns take 1 or 0.
			if ( b)
				return "1";
			return "0";
		}

		private String Wrap ( System.Guid g ) {
			// Written as a quoted Unicode string literal for the uniqueidentifier column.
			return "N'" + g.ToString() + "'";
		}

		/// <summary>
		/// Writes one customer INSERT, then SELECT into cSqlId so the new identity is held in that
		/// script variable; later campaign and creative inserts reference the customer only through
		/// that variable name.
		/// </summary>
		private void WriteCustomerSql( MSCustomer c, String cSqlId, StreamWriter sw ) 
		{
			sw.WriteLine( "INSERT INTO [customer] ([i_industry_id], [i_customer_type], [u_customer_name], [u_customer_contact], [u_customer_url], [u_customer_address], [u_customer_phone], [u_customer_fax], [u_customer_email], [dt_customer_exported], [dt_customer_modified], [u_customer_modified_by], [dt_customer_archived], [u_customer_comments], [u_customer_username], [u_customer_password])" );
			sw.WriteLine( "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15})",
				Wrap(c.IndustryId), 
				Wrap(c.CustomerType), 
				Wrap(c.CustName), 
				Wrap(c.Contact), 
				Wrap(c.Url), 
				Wrap(c.Address), 
				Wrap(c.Phone), 
				Wrap(c.Fax),
				Wrap(c.Email),
				"NULL",
				Wrap(c.DateModified),
				Wrap(c.ModifiedBy),
				"NULL",
				Wrap(c.Comments),
				Wrap(c.UserName),
				"NULL");
			sw.WriteLine( "" );
			// @@identity must be read right after the INSERT, before any other insert replaces it.
			sw.WriteLine( "SELECT {0} = @@identity", cSqlId );
			sw.WriteLine( "" );

		} // WriteCustomerSql


		/// <summary>
		/// custSqlId is the name of a script variable holding the owning customer's id, so it is
		/// inserted unquoted and must already have been assigned.
		/// </summary>
		private void WriteCampaignSql( MSCampaign c, String cSqlId, String custSqlId, StreamWriter sw )
		{
			sw.WriteLine( "INSERT INTO [campaign] ([dt_camp_start], [dt_camp_end], [u_camp_name], [i_event_type_id], [i_camp_events_sched], [b_camp_level_goal], [i_customer_id], [dt_camp_archived], [dt_campaign_exported], [dt_campaign_modified], [u_campaign_modified_by], [b_camp_active], [u_camp_comments])" );
			sw.WriteLine( "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12})",
				Wrap(c.StartDate),
				Wrap(c.EndDate),
				Wrap(c.CampaignName),
				Wrap(c.EventType),
				Wrap(c.EventScheduled),
				Wrap(c.CampLevelGoal),
				custSqlId, 
				"NULL",	// dt_camp_archived date
				"NULL",	// dt_campaign_exported
				Wrap(c.DateModified), // dt_campaign_modified=time last time campaign modified
				Wrap(c.ModifiedBy),	// name of the user who last modified campaign
				Wrap(c.CampaignActive), 
				Wrap(c.Comments) 
				);
			sw.WriteLine( "" );
			sw.WriteLine( "SELECT {0} = @@identity", cSqlId );
			sw.WriteLine( "" );

		} // WriteCampaignSql


		/// <summary>
		/// Writes the page group row and stores its identity in cSqlId so discount xref rows can
		/// point at it.
		/// </summary>
		private void WritePageGroupSql( MSCampPageGroup c, String cSqlId, StreamWriter sw ) 
		{
			sw.WriteLine( "INSERT INTO [Page_Group] ([u_pg_tag],[u_pg_description]) VALUES ({0}, {1})",
							Wrap(c.Name),
							Wrap(c.Description) );
			sw.WriteLine( "" );
			sw.WriteLine( "SELECT {0} = @@identity", cSqlId );
			sw.WriteLine( "" );

		} // WritePageGroupSql


		/// <summary>
		/// Writes the target group row and captures its id, then adds one target row per entry in
		/// c.Targets, each referencing that id through cSqlId.
		/// </summary>
		private void WriteTargetGroupSql( MSCampTargetGroup c, String cSqlId, StreamWriter sw ) 
		{
			// insert into the target_group table
			sw.WriteLine( "INSERT INTO [target_group] ([u_targroup_name]) VALUES ({0})", Wrap(c.Name) );
			sw.WriteLine( "" );
			sw.WriteLine( "SELECT {0} = @@identity", cSqlId );
			sw.WriteLine( "" );

			// insert into target table
			IEnumerator enm = c.Targets.Keys.GetEnumerator();
			int exprId, action;
			while ( enm.MoveNext() ) {
				// Targets maps expression id to action; both key and value go through ToString and
				// Int32.Parse, so each must print as an integer.
				exprId = Int32.Parse(enm.Current.ToString());
				action = Int32.Parse(c.Targets[enm.Current].ToString());
				sw.WriteLine( "INSERT INTO [target] ([i_targroup_id], [i_target_expr_id], [i_target_action]) VALUES ({0}, {1}, {2})", cSqlId, exprId, action );
				sw.WriteLine( "" );
			
			}

		} // WriteTargetGroupSql	

		/// <summary>
		/// Writes the creative row tied to the customer variable, captures its id, then adds one
		/// property-value row per CPValues key.
		/// </summary>
		private void WriteCreativeSql( MSCampCreative c, String cSqlId, String custSqlId, StreamWriter sw ) 
		{
			// insert to creative table
			sw.WriteLine( "INSERT INTO [creative] ([i_customer_id], [i_creative_type_id], [i_creative_size_id], [dt_creative_received]) VALUES ({0}, {1}, {2}, {3})",
							custSqlId,
							Wrap(c.CreativeType),
							Wrap(c.CreativeSize),
							Wrap(c.DateReceived) );
			sw.WriteLine( "" );
			sw.WriteLine( "SELECT {0} = @@identity", cSqlId );
			sw.WriteLine( "" );

			IEnumerator enm = c.CPValues.Keys.GetEnumerator();
			int cpid;
			while ( enm.MoveNext() ) {
				cpid = Int32.Parse(enm.Current.ToString());
				// The property id passes through Wrap(int), so an id equal to CampUndefined would
				// be written as NULL.
				sw.WriteLine( "INSERT INTO [creative_property_value] ([i_creative_id], [i_cp_id], [text_cpv_value]) VALUES ({0}, {1}, {2})", 
					cSqlId, Wrap(cpid), Wrap(c.CPValue(cpid)) );
				sw.WriteLine( "" );

			}
		} // WriteCreativeSql

		/// <summary>
		/// Writes one discount as several linked rows: campaign_item first, then page and target
		/// group xrefs that need its id, then order_discount, and last the eligible-expression rows
		/// that need the discount id. All SqlId arguments are script variable names, not values.
		/// </summary>
		private void WriteDiscountSql( MSDiscount d, String ciSqlId, String discSqlId, String campSqlId, String creativeSqlId, Hashtable pgSqlIds, Hashtable tgSqlIds, StreamWriter sw ) {
			// campaign_item
			sw.WriteLine( "INSERT INTO [campaign_item] ([i_creative_id], [guid_campitem_type], [u_campitem_name], [b_campitem_active], [i_campitem_exposure_limit], [dt_campitem_start], [dt_campitem_end], [i_camp_id], [dt_campitem_archived], [dt_campitem_exported], [dt_campitem_modified], [u_campitem_modified_by], [u_campitem_comments])" );
			sw.WriteLine( "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12})",
				creativeSqlId, 
				Wrap(d.GuidType),
				Wrap(d.CampItemName),
				Wrap(d.CampItemActive),
				Wrap(d.ExposureLimit),
				Wrap(d.StartDate),
				Wrap(d.EndDate),
				campSqlId,
				"NULL", // dt_campaign_archived
				"NULL",	// dt_campaign_export
				Wrap(d.DateModified),	// dt_campaign_modified
				Wrap(d.ModifiedBy),
				Wrap(d.Comments) );
			sw.WriteLine( "" );
			sw.WriteLine( "SELECT {0} = @@identity", ciSqlId );
			sw.WriteLine( "" );


			// page_group_xref
			foreach ( MSCampPageGroup pg in d.PageGroups ) {
				// The Hashtables are keyed by the group objects, so every group in the discount
				// must have been written earlier in WriteSqlFile, or the lookup returns null and
				// ToString throws.
				String pgSqlId = pgSqlIds[pg].ToString();
				sw.WriteLine( "INSERT INTO [page_group_xref] ([i_pg_id], [i_campitem_id]) VALUES ({0}, {1})", pgSqlId, ciSqlId );
				sw.WriteLine( "" );
			}

			// target_group_xref
			foreach ( MSCampTargetGroup tg in d.TargetGroups ) {
				String tgSqlId = tgSqlIds[tg].ToString();
				sw.WriteLine( "INSERT INTO [target_group_xref] ([i_campitem_id], [i_targroup_id]) VALUES ({0}, {1})", ciSqlId, tgSqlId );
				sw.WriteLine( "" );
			}
			
			// order_discount
			sw.WriteLine( "INSERT INTO [order_discount] ([i_campitem_id], [u_disc_description], [b_disc_expressions_used_for_display], [i_disc_template], [i_disc_rank], [i_disc_limit], [b_disc_click_required], [b_disc_disjoint_cond_award], [i_disc_cond_expr], [i_disc_cond_basis], [mny_disc_cond_min], [i_disc_qty_cond_min], [i_disc_award_expr], [i_disc_award_max], [i_disc_offer_type], [mny_disc_offer_value], [b_disc_order_level_discount], [u_disc_special_offer_type],[b_reuse_cond_as_cond],[b_reuse_cond_as_award],[b_reuse_award_as_cond], [b_reuse_award_as_award])" );
			
			// Only one condition amount is written: a quantity condition fills i_disc_qty_cond_min
			// and leaves the money column NULL, and a money condition sets the basis to money and
			// does the reverse.
			int condBasis = MSDiscConstants.ConditionBasis_Quatity;
			String mnyAmount = "NULL";
			String qtyAmount = "NULL";
			if ( d.Condition.BasedOnQuatity ) {
				qtyAmount = Wrap(d.Condition.Quatity);
			}
			else {
				condBasis = MSDiscConstants.ConditionBasis_Money;
				mnyAmount = Wrap(d.Condition.Money);
			}
			bool orderLevel = false;
			
			// The order-level flag is derived from whether a special offer name is set, because
			// Run supplies a name only when it makes an order-level discount.
			if (d.OrderLevelDiscount != null) orderLevel =true;
				
			
			sw.WriteLine( "VALUES ({0}, {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, {9}, {10}, {11}, {12}, {13}, {14}, {15}, {16}, {17}, {18}, {19}, {20}, {21})", 
				ciSqlId, 
				Wrap(d.Description), 
				Wrap(d.ForDisplay), 
				Wrap(d.Template), 
				Wrap(d.Rank), 
				Wrap(d.Limit), 
				Wrap(d.ClickRequired), 
				Wrap(d.Disjoint), 
				Wrap(d.Condition.Expression), 
				condBasis,
				mnyAmount,
				qtyAmount,
				Wrap(d.Award.Expression), 
				Wrap(d.Award.Max), 
				Wrap(d.OfferType), 
				Wrap(d.OfferValue),
				Wrap(orderLevel),
				Wrap(d.OrderLevelDiscount),
				Wrap(d.CondAsCond),
				Wrap(d.CondAsAward),
				Wrap(d.AwardAsCond),
				Wrap(d.AwardAsAward) 
				);
			sw.WriteLine( "" );

			// insert the discount_id to variable ids table
			sw.WriteLine( "SELECT {0} = @@identity", discSqlId );
			sw.WriteLine( "" );

			// insert into order_discount_expression for the eligible expressions
			foreach ( Object o  in d.AllEligible ) {
				// Each eligible target expression id is linked to the discount through the
				// variable captured just above.
				sw.WriteLine( "INSERT INTO [order_discount_expression] ([i_disc_id], [i_discexpr_expr]) VALUES ({0}, {1})", discSqlId, o.ToString() );
				sw.WriteLine( "" );				
			}

		} // WriteDiscountSql


		/// <summary>
		/// Writes the whole generated data set as a script. It declares one int variable per
		/// entity, records each object's variable name in a Hashtable and emits inserts in
		/// dependency order: customers, campaigns, creatives, page groups, target groups, then
		/// discounts. A later section can therefore look up the variable holding a parent's
		/// identity.
		/// </summary>
		private void WriteSqlFile() {
			// establish tables

			// create customer variable
			Hashtable custSqlIds = new Hashtable();
			int custSqlNum = 1;

			// create campaign variable
			Hashtable campSqlIds = new Hashtable();
			int campSqlNum = 1;

			// create creative variable
			Hashtable creativeSqlIds = new Hashtable();
			int creativeSqlNum = 1;
	
			// page group variables	
			Hashtable pgSqlIds = new Hashtable();
			int pgSqlNum = 1;

			// target group variables	
			Hashtable tgSqlIds = new Hashtable();
			int tgSqlNum = 1;

			// create campitem variable
			Hashtable campItemSqlIds = new Hashtable();
			int campItemSqlNum = 1;

			// create discount variable
			Hashtable discSqlIds = new Hashtable();
			int discSqlNum = 1;

			/*****************************
			 * Write to a sql file
			 *****************************/

			if (sqlFileName == null ) throw new MSCampException("no output file name.");

			// StreamWriter(path) creates the file or overwrites an existing one.
			StreamWriter sw = new StreamWriter(sqlFileName);

            sw.WriteLine("/**********************************************************************");
			sw.WriteLine("***********************************************************************");
            sw.WriteLine("This SQL file {0} was automatically created By CS2002 DiscountPop tool", sqlFileName);
			sw.WriteLine("Creation Date : {0}", DateTime.Today);
			sw.WriteLine();
			sw.WriteLine("This SQL script when run will will create: ");
			sw.WriteLine("Customers        = {0}", numOfCustomer);
			sw.WriteLine("Campaigns        = {0}", numOfCampaign);
			sw.WriteLine("PageGroups     = {0}", numOfPageGroup);
			sw.WriteLine("TargetGroups     = {0}", numOfTargetGroup);
			sw.WriteLine("Discounts       = {0}", numOfDiscount);
			sw.WriteLine();
			sw.WriteLine("Note: running this script will delete all existing data in campaign database tables.");
			sw.WriteLine();
			sw.WriteLine("***********************************************************************");
			sw.WriteLine("**********************************************************************/");
			sw.WriteLine();
			
			/*********** cleanup campaign database **************/
			if ( cleanUpDatabase ) {
				// Deletes run child tables before the tables they reference, for example target
				// before target_group and customer last.
				sw.WriteLine("/************ Cleanup the existing data **************/");
				sw.WriteLine();
				sw.WriteLine("delete from [target]");
				sw.WriteLine("delete from [page_group_xref]");
				sw.WriteLine("delete from [page_group]");
				sw.WriteLine("delete from [target_group_xref]");
				sw.WriteLine("delete from [target_group]");
				sw.WriteLine("delete from [order_discount_misc]");
				sw.WriteLine("delete from [order_discount_expression]");
				sw.WriteLine("delete from [order_discount]");
				sw.WriteLine("delete from [ad_item]");
				sw.WriteLine("delete from [campaign_item]");
				sw.WriteLine("delete from [creative_property_value]");
				sw.WriteLine("delete from [creative]");
				sw.WriteLine("delete from [campaign]");
				sw.WriteLine("delete from [customer]");
				sw.WriteLine();
				sw.WriteLine();
			}

			/*********** write customers ********************/

			sw.WriteLine("/************ Create customer(s) **************/");
			sw.WriteLine();

			// Variables are numbered from 1, so the first customer is held in @@i_customer_id1,
			// and the same pattern is used for every other entity kind.
			for ( int i = 0; i < numOfCustomer; i++ ) {
				String cSqlId = "@@i_customer_id" + custSqlNum.ToString();
				sw.WriteLine("declare {0} int", cSqlId );
				custSqlNum++;
				custSqlIds.Add( customers[i], cSqlId );
				WriteCustomerSql( customers[i], cSqlId, sw );
			}

			/*********** write campaigns ********************/

			sw.WriteLine("/************ Create campaign(s) **************/");
			sw.WriteLine();

			for ( int i = 0; i < numOfCampaign; i++ ) {
				String cSqlId = "@@i_camp_id" + campSqlNum.ToString();
				sw.WriteLine("declare {0} int", cSqlId );
				campSqlNum++;
				campSqlIds.Add( campaigns[i], cSqlId );
				// The campaign's owning customer must be among the customers written above, or
				// this Hashtable lookup yields null.
				WriteCampaignSql( campaigns[i], cSqlId, custSqlIds[campaigns[i].Customer].ToString(), sw );
			}

			/*********** write creatives ********************/
			
			sw.WriteLine("/************ Create creative(s) **************/");
			sw.WriteLine();


			// Creatives come after customers because each creative row references its customer's
			// variable.
			for ( int i = 0; i < numOfCreative; i++ ) {
				String cSqlId = "@@i_creative_id" + creativeSqlNum.ToString();
				sw.WriteLine("declare {0} int", cSqlId );
				creativeSqlNum++;
				creativeSqlIds.Add( creatives[i], cSqlId );
				WriteCreativeSql( creatives[i], cSqlId, custSqlIds[creatives[i].Customer].ToString(), sw );
			}


			/*********** write page group ********************/
			
			sw.WriteLine("/************ Create page group(s) **************/");
			sw.WriteLine();

			for ( int i = 0; i < numOfPageGroup; i++ ) {
				String pgSqlId = "@@i_pg_id" + pgSqlNum.ToString();
				sw.WriteLine("declare {0} int", pgSqlId );
				pgSqlNum++;
				pgSqlIds.Add( pagegroups[i], pgSqlId );
				WritePageGroupSql( pagegroups[i], pgSqlId, sw );

			}

			/*********** write target group ********************/
			
			sw.WriteLine("/************ Create target group(s) **************/");
			sw.WriteLine();

			for ( int i = 0; i < numOfTargetGroup; i++ ) {
				String tgSqlId = "@@i_targroup_id" + tgSqlNum.ToString();
				sw.WriteLine("declare {0} int", tgSqlId );
				tgSqlNum++;
				tgSqlIds.Add( targetgroups[i], tgSqlId );
				WriteTargetGroupSql( targetgroups[i], tgSqlId, sw );

			}

			/************** Creat discount ***************/

            sw.WriteLine("/************ Create campaign item(s) and discount(s) **************/");
            sw.WriteLine();

            // Each discount gets two variables, one for its campaign_item row and one for its
            // order_discount row.
            for (int i = 0; i < numOfDiscount; i++)
            {
				// campaign item sql id
				String cSqlId = "@@i_campitem_id" + campItemSqlNum.ToString();
				sw.WriteLine("declare {0} int", cSqlId );
				campItemSqlNum++;
                campItemSqlIds.Add(discounts[i], cSqlId);

				// order_discount sql id
				String discSqlId = "@@i_orderdisount_id" + discSqlNum.ToString();
				sw.WriteLine("declare {0} int", discSqlId );
				discSqlNum++;
				discSqlIds.Add( discounts[i], discSqlId );

				// creative sql id
				String creativeSqlId = null;
				// The creative variable is looked up only when the discount has a creative; Run
				// gives every discount one.
				if (discounts[i].Creative != null) {
					creativeSqlId = creativeSqlIds[discounts[i].Creative].ToString();
				}
			
				// write discount sql
	            WriteDiscountSql(discounts[i], cSqlId, discSqlId, campSqlIds[discounts[i].Campaign].ToString(), creativeSqlId, pgSqlIds, tgSqlIds, sw);
				

            }

			sw.WriteLine();
			sw.WriteLine("/****************** Done *****************/");
			// Closing flushes the buffered script to disk.
			sw.Close();

		} // WriteSqlFile

		/*
		 *		Run() stuff
		 */

		/// <summary>
		/// Runs the data generation program...
		/// </summary>
		public void Run() {

			// Runs the full generation in dependency order: resources, optional cleanup,
			// expression ids, page groups, target groups, customers, campaigns, then a creative
			// plus a discount per slot, and finally the optional SQL script.
			try {
				statusWin = new DiscGenStatus("Initialize....");
				statusWin.Show();
				statusWin.Update();
				
				// initialize DBResource
				MSCampDBResource.Init( campConnStr );
				// initialize ExprStore Resource
				MSExprStoreResource.Init( esConnStr );

				// clean up database
				if ( cleanUpDatabase ) {
					// Cleanup runs against the live database whenever requested, independent of
					// popDatabase and of the script.
					statusWin.StatusText = "Clean up the campaign database....";
					MSCampDBResource.GetInstance().CleanupCampaignDatabase();
				}


				// retrieve product expression ids and target expression ids from eStore database
				productExprIds = MSExprStoreResource.GetInstance().ProductExpressions;
				// The clamping below must follow this fetch, because every later random index is
				// drawn from 0 up to the clamped count.
				targetExprIds = MSExprStoreResource.GetInstance().TargetExpressions;

				// if number of desired target expressions is bigger than number of expression ids 
				// that we can have, fix the number of target expression to be that number.
				
				if ( numOfTargetExpr > targetExprIds.Count ) 
					numOfTargetExpr = targetExprIds.Count;
			
				// if number of desired product expression is bigger than number of expression ids
				// that we can have, fix the number of product expression to be that number
				
				if ( numOfProductExpr > productExprIds.Count )
					numOfProductExpr = productExprIds.Count;

				// Throw exception if number of expression in expression store is 0 and number of 
				// target_group is > 0 (indicating that we are generating target_groups that will
				// have nothing in it).

				if ( ( numOfTargetExpr == 0 ) && ( numOfTargetGroup > 0 ) )
					throw new MSCampException("No Target expression can be found. So we can't create target group(s).");
				
				// this is for random number

				Random rnd = new Random();
		
				// create page group(s) 
				int pgOffset = MSCampDBResource.GetInstance().MaxPageGroupId() + 1;

				// Names continue after the current highest id; if MaxPageGroupId returns 41, the
				// first new group is PageGroup42.
				for ( int i = 0; i < numOfPageGroup; i++ ) {
					
					int pgIndex = pgOffset + i;

					MSCampPageGroup pg = new MSCampPageGroup("PageGroup" + pgIndex.ToString(), "Page Group " + pgIndex.ToString());
					if ( popDatabase ) pg.SaveToDatabase();
					pagegroups[i] = pg;
				}

				// create target groups(s)
				int tgOffset = MSCampDBResource.GetInstance().MaxTargetGroupId() + 1;

				for ( int i = 0; i < numOfTargetGroup; i++ ) {
					
					int tgIndex = tgOffset + i;

					MSCampTargetGroup tg = new MSCampTargetGroup( "TargetGroup" + tgIndex.ToString() );

					// configureupto maxNumOfExprPerTG + 1 target expressions for each target group
					int expnum = rnd.Next( 0, maxNumOfExprPerTG );
					// expnum is 0 to 2 and the loop is inclusive, giving one to three targets; the
					// same expression id may be drawn more than once.
					for ( int j = 0; j <= expnum; j++ ) {
						// The action is drawn from TargetAction_MinVal up to but excluding
						// TargetAction_MaxVal.
						tg.AddTarget( Int32.Parse(targetExprIds[rnd.Next(0, numOfTargetExpr)].ToString()),
							rnd.Next( MSCampConstants.TargetAction_MinVal, MSCampConstants.TargetAction_MaxVal ) );
					}

					if ( popDatabase ) tg.SaveToDatabase();
					targetgroups[i] = tg;
				}

				// create customers and campaigns		
				statusWin.StatusText = "Create customers and campaigns....";
				// The same offset scheme names customers, so their numbers follow the existing
				// maximum customer id.
				int custOffset = MSCampDBResource.GetInstance().MaxCustomerId() + 1;

				for ( int i = 0; i < numOfCustomer; i++ ) {

					int custIndex = custOffset + i;

					// create a customer
					MSCustomer cust = new MSCustomer( 
						MSCampConstants.Industry_ComputerSoftware, 
						MSCampConstants.CustomerType_Advertiser,
						"Discount Customer " + custIndex.ToString(), 
						"http://www.customer.example", 
						"100 Sample Rd Testville, 00000 USA" , 
						"(555) 555-0100",
						null,
						null,
						MSCampConstants.CampDateUndefined,
						System.DateTime.Today,
						null,
						MSCampConstants.CampDateUndefined,
						null,
						null,
						null );

					if ( popDatabase ) cust.SaveToDatabase();
					customers[i] = cust;
				} // for

				// initialize loops and variables
				int campAssigned = numOfCampaign;
				// Integer division spreads campaigns: with 7 campaigns and 2 customers each gets
				// 3, the last customer takes everything left (4), and ind walks campaigns[] from 0
				// to 6.
				int maxCampaignsPerCustomer = numOfCampaign / numOfCustomer;
				int ind = 0;


				int campOffset = MSCampDBResource.GetInstance().MaxCampId() + 1;

				for ( int i = 0; i < numOfCustomer; i++ ) {
	
					// make sure that you do not assign more than you have left
					if ( campAssigned < maxCampaignsPerCustomer ) 
						maxCampaignsPerCustomer = campAssigned;

					// for last customer, give him/her all the camapigns left over
					if ( i == (numOfCustomer - 1) )
						maxCampaignsPerCustomer = campAssigned;
	
					// assign a certain ramdom number (rnd) of campaigns to that customer
					for ( int j = 0; j < maxCampaignsPerCustomer; j++ ) {
	
						// Campaign names use the offset plus the running index, so numbering is
						// continuous across customers.
						int campIndex = campOffset + ind;
						MSCampaign c = new MSCampaign("Discount Campaign " + campIndex.ToString(), customers[i]);
						if ( popDatabase ) c.SaveToDatabase();
						campaigns[ind++] = c;

					} // for

					// campAssigned counts campaigns still to hand out; the guard above caps the
					// per-customer share at that number.
					campAssigned -= maxCampaignsPerCustomer;

				} // for

				// create the discounts and campaign items

				statusWin.StatusText = "Create discounts....";
				// The same spreading is reused for discounts per campaign: 164 discounts over 7
				// campaigns gives 23 each to the first six and 26 to the last.
				campAssigned = numOfDiscount;
				maxCampaignsPerCustomer = numOfDiscount / numOfCampaign;
 				ind = 0;
					
				for ( int i = 0; i < numOfCampaign; i++ ) {
	
					// make sure that you do not assign more than you have left
					if ( campAssigned < maxCampaignsPerCustomer ) 
						maxCampaignsPerCustomer = campAssigned;

					// for last campaign, give him/her all the discounts left over
					if ( i == ( numOfCampaign - 1 ) )
						maxCampaignsPerCustomer = campAssigned;
	
					// assign a certain ramdom number (rnd) of campaigns to that customer
					for ( int j = 0; j < maxCampaignsPerCustomer; j++ ) {

						// create a creative
						MSCampCreative cr = new MSCampCreative(campaigns[i].Customer, 2, 1 );
						// add nmae and url
						cr.AddCPValue(11, imageUrl);
						cr.AddCPValue(12, redirUrl); 
						if ( popDatabase ) cr.SaveToDatabase();
						// The shared index ind keeps creatives[k] and discounts[k] paired, so the
						// discount at each slot uses the creative made just before it.
						creatives[ind] = cr;

						// create a disount and fill out random fields
						bool tmpDisjoint = false;
						if ( rnd.Next( 0,100 ) < percentDisjointTrue ) tmpDisjoint = true;

						int award_type = MSDiscConstants.OfferType_Percentage;
						if ( rnd.Next( 0,100 ) < percentDollarAward )
							award_type = MSDiscConstants.OfferType_Dollar;

						// optional fields
						bool tmpOD = false;
						String tmpODName = null;
						// An order-level discount is chosen about 10 percent of the time; of
						// those, half by default are named as shipping discounts and the rest get
						// the generic name.
						if ( rnd.Next( 0,100 ) < percentOrderLevelDisc) {
							tmpOD = true;
							if ( rnd.Next( 0,100 ) < percentShippingDisc) {
								tmpODName = "Shipping_Discount";
							}
							else {
								tmpODName = "orderleveldiscount";
							}
						}
						
						// reusability fields
						bool tmpCCTrue = false;
						bool tmpCATrue = false;
						bool tmpACTrue = false;
						bool tmpAATrue = false;
											
						// Each of the four reuse flags is drawn independently, each true about one
						// time in ten.
						if ( rnd.Next( 0,100 ) < percentCCTrue ) tmpCCTrue = true;
						if ( rnd.Next( 0,100 ) < percentCATrue ) tmpCATrue = true;
						if ( rnd.Next( 0,100 ) < percentACTrue ) tmpACTrue = true;
						if ( rnd.Next( 0,100 ) < percentAATrue ) tmpAATrue = true;

						// generate the discount
						MSDiscount d = new MSDiscount(
							cr,
							"Campaign Item " + cr.CreativeId.ToString(),
							campaigns[i],
							"Discount " + cr.CreativeId.ToString(),
							rnd.Next( minDiscRank, (maxDiscRank + 1) ),
							rnd.Next( 0, (maxDiscLimit+1) ),
							tmpDisjoint,
							null,
							null, 
							award_type,							
							(rnd.NextDouble() * maxOfferAmount),
							tmpOD,
							tmpODName,
							tmpCCTrue,
							tmpCATrue,
							tmpACTrue,
							tmpAATrue											
						);

						// define the condition
						bool tmpQuantity = false;
						// Unused amounts keep the CampUndefined sentinel; the quantity branch runs
						// about 70 percent of the time by default.
						int tmpQty = MSCampConstants.CampUndefined;
						double tmpMny = MSCampConstants.CampUndefined;
						if ( rnd.Next( 0,100 ) < percentQtyCondition ) {
							tmpQuantity = true;
							tmpQty = rnd.Next( 0, maxQtyAmount );
						}
						else {
							tmpMny = rnd.NextDouble() * maxMnyAmount;
						}
						
						int tmpCondExpr = MSCampConstants.CampUndefined;
						// With no product expressions available, the condition expression stays
						// CampUndefined, which Wrap writes as NULL.
						if ( numOfProductExpr > 0 )
							tmpCondExpr = Int32.Parse(productExprIds[rnd.Next( 0, numOfProductExpr )].ToString());

						MSCondition cond = new MSCondition(
							tmpQuantity, 
							tmpQty, 
							tmpMny,
							tmpCondExpr
							);

						// define the awards
						int tmpAwardExpr = MSCampConstants.CampUndefined;
						if ( numOfProductExpr > 0 )
							tmpAwardExpr = Int32.Parse(productExprIds[rnd.Next( 0, numOfProductExpr )].ToString());

						// The award max is 0 to 4, and its expression is drawn the same way as the
						// condition's, independently.
						MSAward award = new MSAward(
							rnd.Next( 0, maxAwardMax ),
							tmpAwardExpr);

						d.Condition = cond;
						d.Award = award;
						
						// define the eligible_expressions
						if ( numOfTargetExpr > 0 ) {
							// rnd.Next in the loop condition is evaluated again on every pass, so
							// how many expressions are added comes from repeated draws rather than
							// a single drawn count.
							for ( int j1 = 0; j1 < rnd.Next( 0, (maxNumofTargetExprPerDiscount + 1) ); j1++ )
								d.AddEligibleExpr(Int32.Parse(targetExprIds[rnd.Next( 0, numOfTargetExpr )].ToString()));
						}

						// define the page groups
						if ( numOfPageGroup > 0 ) {
							// The same repeated bound draw applies here, and the same page group
							// can be added more than once.
							for ( int j1 = 0; j1 < rnd.Next( 0, (maxNumofPageGroupPerDiscount + 1) ); j1++ )
								d.AddPageGroup(pagegroups[rnd.Next( 0, numOfPageGroup )]);
						}

						// define the target groups
						if ( numOfTargetGroup > 0 ) {
							for ( int j1 = 0; j1 < rnd.Next( 0, (maxNumofTargetGroupPerDiscount + 1) ); j1++ )
								d.AddTargetGroup(targetgroups[rnd.Next( 0, numOfTargetGroup )]);
						}
						
						// save it to the database
						if ( popDatabase ) d.SaveToDatabase();
						// The discount is stored even when not saved, so WriteSqlFile can still
						// emit it.
						discounts[ind] = d;

						ind++;

					} // for

					campAssigned -= maxCampaignsPerCustomer;

				} // for

				// write sql files 
				if ( sqlFileName != null ) {
						// The script is written only after every array is filled, since
						// WriteSqlFile reads all of them.
						statusWin.StatusText = "Write output sql file....";
					WriteSqlFile();
				}

				
			} // end of try
			catch( System.Security.SecurityException ) {
				// A security exception is rethrown as an MSCampException with a message asking for
				// local use.
				throw new MSCampException("Please run the DiscountPop tool locally.");
			}
			catch (Exception e) {
				throw e;
			}
			finally {
				// Runs on success and on failure, so the status window never outlives Run.
				if (statusWin != null) {
					statusWin.Close();
					statusWin.Dispose();
				}
			}


		} // Run()

	} // class
} // namespace
