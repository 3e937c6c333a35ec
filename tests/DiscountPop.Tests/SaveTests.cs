/*
 * Each entity saved to the campaign database, then saved again to update the same rows.
 */
using System;
using Microsoft.CommerceServer.Test.CampGen;
using Microsoft.CommerceServer.Test.DiscGen;
using Xunit;

namespace DiscountPop.Tests
{
	/// <summary>
	/// Each test's constructor initialises MSCampDBResource, and each test saves an entity twice to
	/// check that the second save updates the existing rows.
	/// </summary>
	public class SaveTests : IClassFixture<StandIn>
	{
		StandIn db;

		public SaveTests(StandIn standIn)
		{
			db = standIn;
			MSCampDBResource.Init(db.ConnStr);
		}

		/// <summary>
		/// The customer, campaign and creative are saved here because a discount's save refuses
		/// related entities that are not yet saved; the discount itself is returned unsaved, with 5
		/// and 12.5 passed through unchanged.
		/// </summary>
		public static MSDiscount Discount(MSCondition cond, MSAward award, int offerType, bool orderLevel, string specialOffer)
		{
			MSCustomer cust = new MSCustomer("Discount Customer", "http://customer.example");
			cust.SaveToDatabase();
			MSCampaign camp = new MSCampaign("Discount Campaign", cust);
			camp.SaveToDatabase();
			MSCampCreative cr = new MSCampCreative(cust, 2, 1);
			cr.SaveToDatabase();
			return new MSDiscount(cr, "Campaign Item", camp, "Discount", 5, cond, award, offerType, 12.5, orderLevel, specialOffer);
		}

		[Fact]
		public void CustomerAndCampaignUpdateTheirRows()
		{
			MSCustomer cust = new MSCustomer("Customer A", "http://a.example");
			cust.SaveToDatabase();
			cust.CustName = "Customer B";
			cust.SaveToDatabase();
			// The second save updates the same row, so there is still one customer with the new
			// name.
			Assert.Equal(1, db.Count("customer where i_customer_id = " + cust.CustId));
			Assert.Equal("Customer B", db.Scalar("select u_customer_name from customer where i_customer_id = " + cust.CustId));

			MSCampaign camp = new MSCampaign("Campaign A", cust);
			camp.SaveToDatabase();
			camp.CampaignName = "Campaign B";
			camp.SaveToDatabase();
			Assert.Equal(1, db.Count("campaign where i_camp_id = " + camp.CampaignId));
			Assert.Equal(cust.CustId, db.Scalar("select i_customer_id from campaign where u_camp_name = 'Campaign B'"));
		}

		[Fact]
		public void CreativeInsertsAPropertyAddedLater()
		{
			MSCustomer cust = new MSCustomer("Creative Customer");
			cust.SaveToDatabase();
			MSCampCreative cr = new MSCampCreative(cust, 2, 1);
			// Property 12 is added after the first save, so the second save must insert it while
			// keeping property 11, giving 2 values.
			cr.AddCPValue(11, "image.jpg");
			cr.SaveToDatabase();
			cr.AddCPValue(12, "http://www.shop.example/default.asp");
			cr.CreativeSize = 3;
			cr.SaveToDatabase();
			Assert.Equal(3, db.Scalar("select i_creative_size_id from creative where i_creative_id = " + cr.CreativeId));
			Assert.Equal(2, db.Count("creative_property_value where i_creative_id = " + cr.CreativeId));
			Assert.Equal("http://www.shop.example/default.asp", db.Scalar("select text_cpv_value from creative_property_value where i_cp_id = 12 and i_creative_id = " + cr.CreativeId));
		}

		[Fact]
		public void PageGroupIsSavedOnceAndTargetGroupRewritesItsTargets()
		{
			MSCampPageGroup pg = new MSCampPageGroup("PageGroupOnce", "Page Group Once");
			pg.SaveToDatabase();
			// A second save of the same page group adds no second row.
			pg.SaveToDatabase();
			Assert.Equal(1, db.Count("page_group where u_pg_tag = 'PageGroupOnce'"));

			MSCampTargetGroup tg = new MSCampTargetGroup("TargetGroupA");
			tg.AddTarget(1, MSCampConstants.TargetAction_Target);
			tg.AddTarget(2, MSCampConstants.TargetAction_Require);
			tg.SaveToDatabase();
			// After removing expression 1 and adding 3, the targets are 2 and 3, so their sum is
			// 5; the Exclude target is stored with action 2.
			tg.DeleteTarget(1);
			tg.AddTarget(3, MSCampConstants.TargetAction_Exclude);
			tg.Name = "TargetGroupB";
			tg.SaveToDatabase();
			Assert.Equal("TargetGroupB", db.Scalar("select u_targroup_name from target_group where i_targroup_id = " + tg.Id));
			Assert.Equal(5, db.Scalar("select sum(i_target_expr_id) from target where i_targroup_id = " + tg.Id));
			Assert.Equal(2, db.Scalar("select i_target_action from target where i_target_expr_id = 3 and i_targroup_id = " + tg.Id));
		}

		[Fact]
		public void DiscountRewritesItsItemLinksMiscRowAndExpressions()
		{
			// The first save links PG1, TG and expression 4; the second save swaps these for PG2,
			// no target group, and expressions 5 and 6.
			MSDiscount d = Discount(new MSCondition(2, 7), new MSAward(1, 8), MSDiscConstants.OfferType_Dollar, false, null);
			MSCampPageGroup pg1 = new MSCampPageGroup("PG1", "Page Group 1");
			MSCampPageGroup pg2 = new MSCampPageGroup("PG2", "Page Group 2");
			MSCampTargetGroup tg = new MSCampTargetGroup("TG");
			tg.AddTarget(1, MSCampConstants.TargetAction_Target);
			pg1.SaveToDatabase();
			pg2.SaveToDatabase();
			tg.SaveToDatabase();
			d.AddPageGroup(pg1);
			d.AddTargetGroup(tg);
			d.AddEligibleExpr(4);
			d.SaveToDatabase();

			d.RemovePageGroup(pg1);
			d.AddPageGroup(pg2);
			d.RemoveTargetGroup(tg);
			d.RemoveEligibleExpr(4);
			d.AddEligibleExpr(5);
			d.AddEligibleExpr(6);
			// Setting Money switches the condition to a money basis, which the misc row must
			// reflect after the second save.
			d.Condition.Money = 30.0;
			d.CampItemName = "Campaign Item Renamed";
			d.SaveToDatabase();

			string item = " where i_campitem_id = " + d.CampItemId;
			// The item and discount keep their ids, and the links are rewritten: only pg2 is
			// linked, no target group remains, there is one misc row, and the expression ids sum
			// to 5 + 6 = 11.
			Assert.Equal("Campaign Item Renamed", db.Scalar("select u_campitem_name from campaign_item" + item));
			Assert.Equal(pg2.Id, db.Scalar("select i_pg_id from page_group_xref" + item));
			Assert.Equal(1, db.Count("page_group_xref" + item));
			Assert.Equal(0, db.Count("target_group_xref" + item));
			Assert.Equal(1, db.Count("order_discount" + item));
			Assert.Equal(30.0, db.Scalar("select mny_disc_cond_min from order_discount" + item));
			Assert.Equal(d.Id, db.Scalar("select i_disc_id from order_discount" + item));
			Assert.Equal(1, db.Count("order_discount_misc where i_disc_id = " + d.Id));
			Assert.Equal(MSDiscConstants.ConditionBasis_Money, db.Scalar("select i_disc_cond_type from order_discount_misc where i_disc_id = " + d.Id));
			Assert.Equal(11, db.Scalar("select sum(i_discexpr_expr) from order_discount_expression where i_disc_id = " + d.Id));
		}
	}
}
