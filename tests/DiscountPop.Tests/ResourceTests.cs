/*
 * The campaign database and expression store resources.
 */
using System;
using System.Collections;
using Microsoft.CommerceServer.Test.CampGen;
using Xunit;

namespace DiscountPop.Tests
{
	/// <summary>
	/// xUnit builds a new instance for each test, so MSCampDBResource.Init runs again before every
	/// test, including the one after the test that disposes the resource.
	/// </summary>
	public class ResourceTests : IClassFixture<StandIn>
	{
		StandIn db;

		public ResourceTests(StandIn standIn)
		{
			db = standIn;
			MSCampDBResource.Init(db.ConnStr);
		}

		[Fact]
		public void CleanupEmptiesEveryCampaignTable()
		{
			// Each table gets one row of default values, so cleanup has something to delete in
			// every table.
			foreach (string table in StandIn.Tables)
				db.Exec("insert into " + table + " default values");
			MSCampDBResource.GetInstance().CleanupCampaignDatabase();
			foreach (string table in StandIn.Tables)
				Assert.Equal(0, db.Count(table));
		}

		[Fact]
		public void MaxIdsAreZeroOnEmptyTablesAndTheHighestIdOtherwise()
		{
			MSCampDBResource res = MSCampDBResource.GetInstance();
			// Cleanup first, so each Max...Id query reads an empty table; the test expects their
			// sum to be 0.
			res.CleanupCampaignDatabase();
			Assert.Equal(0, res.MaxCustomerId() + res.MaxCampId() + res.MaxCampItemId() + res.MaxCreativeId()
				+ res.MaxPageGroupId() + res.MaxTargetGroupId() + res.MaxAdId() + res.MaxDiscountId());
			// Inserting 41 and then 3 shows that MaxCustomerId returns the highest id, not the
			// last one inserted.
			db.Exec("insert into customer (i_customer_id) values (41), (3)");
			db.Exec("insert into campaign (i_camp_id) values (42)");
			db.Exec("insert into campaign_item (i_campitem_id) values (43)");
			db.Exec("insert into creative (i_creative_id) values (44)");
			db.Exec("insert into page_group (i_pg_id) values (45)");
			db.Exec("insert into target_group (i_targroup_id) values (46)");
			db.Exec("insert into ad_item (i_aditem_id) values (47)");
			db.Exec("insert into order_discount (i_disc_id) values (48)");
			Assert.Equal(41, res.MaxCustomerId());
			Assert.Equal(42, res.MaxCampId());
			Assert.Equal(43, res.MaxCampItemId());
			Assert.Equal(44, res.MaxCreativeId());
			Assert.Equal(45, res.MaxPageGroupId());
			Assert.Equal(46, res.MaxTargetGroupId());
			Assert.Equal(47, res.MaxAdId());
			Assert.Equal(48, res.MaxDiscountId());

			// After Dispose, a save through the resource throws InvalidOperationException.
			res.Dispose();
			Assert.Throws<InvalidOperationException>(delegate { new MSCustomer("Closed").SaveToDatabase(); });
		}

		[Fact]
		public void ExpressionStoreListsCampaignsAndCatalogIds()
		{
			// Id 8 is neither CAMPAIGNS nor CATALOG, so it must appear in neither list.
			db.Exec("insert into ES_ExprInfo values (5, 'CAMPAIGNS'), (6, 'CAMPAIGNS'), (7, 'CATALOG'), (8, 'OTHER')");
			MSExprStoreResource.Init(db.ConnStr);
			Assert.Equal(new object[] { 5, 6 }, MSExprStoreResource.GetInstance().TargetExpressions.ToArray());
			Assert.Equal(new object[] { 7 }, MSExprStoreResource.GetInstance().ProductExpressions.ToArray());

			// Nothing listens on port 1, and the two-second timeout keeps the failure short.
			MSCampException e = Assert.Throws<MSCampException>(delegate { MSExprStoreResource.Init("Data Source=127.0.0.1,1;Connect Timeout=2"); });
			Assert.StartsWith("Can't connect to Expression database.", e.Message);
		}
	}
}
