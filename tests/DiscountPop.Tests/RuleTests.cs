/*
 * The rules the saves rest on: DBValidate, the order checks that throw before any database
 * work, MSCondition's basis and buy-anything, and the type codes of the discount's misc row.
 */
using System;
using Microsoft.CommerceServer.Test.CampGen;
using Microsoft.CommerceServer.Test.DiscGen;
using Xunit;

namespace DiscountPop.Tests
{
	/// <summary>
	/// Each test's constructor initialises MSCampDBResource with the shared connection before any
	/// save.
	/// </summary>
	public class RuleTests : IClassFixture<StandIn>
	{
		StandIn db;

		public RuleTests(StandIn standIn)
		{
			db = standIn;
			MSCampDBResource.Init(db.ConnStr);
		}

		/// <summary>
		/// The helper compares the whole exception message, not just the exception type.
		/// </summary>
		static void Throws(string message, MSCampEntity entity)
		{
			Assert.Equal(message, Assert.Throws<MSCampException>(delegate { entity.SaveToDatabase(); }).Message);
		}

		[Fact]
		public void InvalidDataIsRefused()
		{
			Throws("Customer data is not valid.", new MSCustomer());
			MSCustomer cust = new MSCustomer("Rules Customer");
			cust.SaveToDatabase();
			// The end date is the day before the start date.
			Throws("Campaign data is not valid.", new MSCampaign(DateTime.Today, DateTime.Today.AddDays(-1), "Backwards", 0, 0, true, cust));
			Assert.False(new MSCampaign().DBValidate());
			Throws("Creative data is not valid.", new MSCampCreative(cust, MSCampConstants.CampUndefined, 1));
			Throws("Page Group data is not valid.", new MSCampPageGroup("NoDescription", null));
			Throws("Target Group data is not valid.", new MSCampTargetGroup("NoTargets"));
			MSCampTargetGroup tg = new MSCampTargetGroup("BadAction");
			// A target whose action is TargetAction_MaxVal makes the group invalid.
			tg.AddTarget(1, MSCampConstants.TargetAction_MaxVal);
			Assert.False(tg.DBValidate());

			// Offer type 3 fails validation until the offer type is set to OfferType_Percentage.
			MSDiscount d = SaveTests.Discount(new MSCondition(1, 2), new MSAward(1, 2), 3, false, null);
			Assert.False(d.DBValidate());
			d.OfferType = MSDiscConstants.OfferType_Percentage;
			Assert.True(d.DBValidate());
			// Walking one discount through several values: an exposure limit of -1 fails and 0
			// passes, and an award Max of CampUndefined fails.
			d.ExposureLimit = -1;
			Assert.False(d.DBValidate());
			d.ExposureLimit = 0;
			d.Award.Max = MSCampConstants.CampUndefined;
			Assert.False(d.DBValidate());
			d.Award.Max = 1;
			// A condition whose money is CampUndefined fails; setting Money to 5.0 makes it valid
			// again, and a null OrderLevelDiscount still passes.
			d.Condition = new MSCondition(false, 0, MSCampConstants.CampUndefined, 2);
			Assert.False(d.DBValidate());
			d.Condition.Money = 5.0;
			d.OrderLevelDiscount = null;
			Assert.True(d.DBValidate());
			d = SaveTests.Discount(new MSCondition(), new MSAward(), MSDiscConstants.OfferType_Dollar, true, null);
			Throws("Campaign Item data is not valid.", d);
			// The invalid campaign item is refused before any row is inserted, so no campaign_item
			// row points at the saved creative.
			Assert.Equal(0, db.Count("campaign_item where i_creative_id = " + d.Creative.CreativeId));
		}

		[Fact]
		public void SavingBeforeTheRelatedEntitiesThrowsBeforeAnyRow()
		{
			MSCustomer cust = new MSCustomer("Unsaved Customer");
			// The campaign and the creative both check that their customer is saved, and they
			// throw before writing anything, as the counts below show.
			Throws("Please save customer into database first.", new MSCampaign("Unsaved Campaign", cust));
			Throws("Please save customer into database first.", new MSCampCreative(cust, 2, 1));
			Assert.Equal(0, db.Count("customer where u_customer_name = 'Unsaved Customer'"));
			Assert.Equal(0, db.Count("campaign where u_camp_name = 'Unsaved Campaign'"));

			cust.SaveToDatabase();
			MSCampaign camp = new MSCampaign("Order Campaign", cust);
			MSCampCreative cr = new MSCampCreative(cust, 2, 1);
			// The saved entities are checked in a fixed order: creative, then campaign, then page
			// groups, then target groups; each save below clears one check and exposes the next.
			MSDiscount d = new MSDiscount(cr, "Order Item", camp, "Order", 1, new MSCondition(), new MSAward(), 1, 1.0);
			Throws("Please save creative into database first.", d);
			cr.SaveToDatabase();
			Throws("Please save campaign into database first.", d);
			camp.SaveToDatabase();
			MSCampPageGroup pg = new MSCampPageGroup("OrderPG", "Order PG");
			d.AddPageGroup(pg);
			Throws("Please save page group into database first.", d);
			pg.SaveToDatabase();
			MSCampTargetGroup tg = new MSCampTargetGroup("OrderTG");
			tg.AddTarget(1, MSCampConstants.TargetAction_Sponsor);
			d.AddTargetGroup(tg);
			Throws("Please save target group into database first.", d);
			// None of the failed attempts wrote the campaign item.
			Assert.Equal(0, db.Count("campaign_item where u_campitem_name = 'Order Item'"));
		}

		[Fact]
		public void ConditionSwitchesItsBasisAndBuyAnythingIsConditionTypeThree()
		{
			// Setting Money switches the condition to a money basis and sets Quatity to
			// CampUndefined; setting Quatity then sets Money to CampUndefined in turn.
			MSCondition cond = new MSCondition(4, 9);
			cond.Money = 20.0;
			Assert.False(cond.BasedOnQuatity);
			Assert.Equal(MSCampConstants.CampUndefined, cond.Quatity);
			cond.Quatity = 0;
			Assert.Equal(MSCampConstants.CampUndefined, (int)cond.Money);
			Assert.False(cond.IsBuyAnything);
			// An undefined Expression makes IsBuyAnything true; setting IsBuyAnything to true also
			// moves the basis back to quantity.
			cond.Expression = MSCampConstants.CampUndefined;
			Assert.True(cond.IsBuyAnything);
			cond.Money = 3.0;
			cond.IsBuyAnything = true;
			Assert.True(cond.BasedOnQuatity);

			MSDiscount d = SaveTests.Discount(cond, new MSAward(), MSDiscConstants.OfferType_Dollar, false, null);
			d.SaveToDatabase();
			// A buy-anything condition is stored with condition type 3 and a quantity basis.
			Assert.Equal(3, db.Scalar("select i_disc_cond_type from order_discount_misc where i_disc_id = " + d.Id));
			Assert.Equal(MSDiscConstants.ConditionBasis_Quatity, db.Scalar("select i_disc_cond_basis from order_discount where i_disc_id = " + d.Id));
		}

		/// <summary>
		/// The award type depends on the order-level flag and the special offer text; the text
		/// matches only in its exact case, because the lowercase spelling gives 0 rather than 3.
		/// </summary>
		[Theory]
		[InlineData(true, "Shipping_Discount", 3)]
		[InlineData(true, "shipping_discount", 0)]
		[InlineData(false, null, 2)]
		public void MiscRowCarriesTheAwardType(bool orderLevel, string specialOffer, int awardType)
		{
			MSDiscount d = SaveTests.Discount(new MSCondition(1, 2), new MSAward(1, 2), MSDiscConstants.OfferType_Percentage, orderLevel, specialOffer);
			d.SaveToDatabase();
			Assert.Equal(awardType, db.Scalar("select i_disc_award_type from order_discount_misc where i_disc_id = " + d.Id));
		}
	}
}
