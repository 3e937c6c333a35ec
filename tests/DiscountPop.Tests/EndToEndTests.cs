/*
 * DiscountPop.exe run as a user runs it, against the stand-in.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace DiscountPop.Tests
{
	/// <summary>
	/// The class fixture gives every test in this class one shared StandIn; each test calls Reset
	/// before it runs the tool, so no test depends on rows another test left behind.
	/// </summary>
	public class EndToEndTests : IClassFixture<StandIn>
	{
		StandIn db;
		/// <summary>
		/// These counts are reused by several tests, and their assertions expect exactly 2
		/// customers, 3 campaigns, 7 discounts, 2 page groups and 2 target groups.
		/// </summary>
		const string Small = " /customers:2 /campaigns:3 /discounts:7 /pagegroups:2 /targetgroups:2";
		/// <summary>
		/// Expression ids 1 to 3 are CAMPAIGNS rows and 4 to 5 are CATALOG rows, so the assertions
		/// below expect targets and discount expressions to use only 1, 2 or 3.
		/// </summary>
		const string Expressions = "(1, 'CAMPAIGNS'), (2, 'CAMPAIGNS'), (3, 'CAMPAIGNS'), (4, 'CATALOG'), (5, 'CATALOG')";

		public EndToEndTests(StandIn standIn)
		{
			db = standIn;
		}

		Tool Run(string options)
		{
			// Both connection options get the same string because ES_ExprInfo and the campaign
			// tables share one database here; the quotes keep the string, which has spaces in it,
			// as one argument.
			return Tool.Run("/campconn:\"" + db.ConnStr + "\" /esconn:\"" + db.ConnStr + "\"" + options);
		}

		[Fact]
		public void PopulatesTheCampaignDatabaseAndContinuesTheNumbers()
		{
			db.Reset(Expressions);
			Tool t = Run(Small);
			Assert.True(t.ExitCode == 0, t.Error);
			Assert.Equal(2, db.Count("customer"));
			Assert.Equal(3, db.Count("campaign where i_customer_id in (select i_customer_id from customer)"));
			Assert.Equal(2, db.Count("page_group"));
			Assert.Equal(2, db.Count("target_group"));
			// This counts the target groups whose number of targets falls outside 1 to 3; none
			// may.
			Assert.Equal(0, db.Count("target_group where (select count(*) from target where target.i_targroup_id = target_group.i_targroup_id) not between 1 and 3"));
			Assert.Equal(0, db.Count("target where i_target_expr_id not in (1, 2, 3)"));
			// The joins count only discounts that have a campaign item, a creative and a misc row,
			// so 7 means each of the 7 discounts got all three.
			Assert.Equal(7, db.Count("order_discount d join campaign_item i on i.i_campitem_id = d.i_campitem_id join creative c on c.i_creative_id = i.i_creative_id join order_discount_misc m on m.i_disc_id = d.i_disc_id"));
			Assert.Equal(7, db.Count("creative_property_value where i_cp_id = 11 and text_cpv_value = 'image.jpg'"));
			Assert.Equal(7, db.Count("creative_property_value where i_cp_id = 12 and text_cpv_value = 'default.asp'"));
			Assert.Equal(0, db.Count("order_discount_expression where i_discexpr_expr not in (1, 2, 3)"));

			// The second run adds one of each on top of the first run's rows, and the new names
			// carry on the numbering: after 2 customers comes 'Discount Customer 3', and after 3
			// campaigns comes 'Discount Campaign 4'.
			Assert.Equal(0, Run(" /customers:1 /campaigns:1 /discounts:1 /pagegroups:1 /targetgroups:1").ExitCode);
			Assert.Equal(1, db.Count("customer where u_customer_name = 'Discount Customer 3'"));
			Assert.Equal(1, db.Count("campaign where u_camp_name = 'Discount Campaign 4'"));
			Assert.Equal(1, db.Count("page_group where u_pg_tag = 'PageGroup3'"));
			Assert.Equal(1, db.Count("target_group where u_targroup_name = 'TargetGroup3'"));
		}

		[Fact]
		public void WritesTheScriptWithoutSavingRows()
		{
			db.Reset(Expressions);
			string file = Path.GetTempFileName();
			// LC_ALL is inherited by the tool's process, so the tool runs under a German locale;
			// the finally block restores the old value even if the run fails.
			string culture = Environment.GetEnvironmentVariable("LC_ALL");
			Environment.SetEnvironmentVariable("LC_ALL", "de_DE.UTF-8");
			try {
				Assert.Equal(0, Run(Small + " /nopop /sql:" + file).ExitCode);
			} finally {
				Environment.SetEnvironmentVariable("LC_ALL", culture);
			}
			string sql = File.ReadAllText(file);
			File.Delete(file);
			Assert.Contains("Customers        = 2", sql);
			// Even under the German locale, no digit in the script may be followed by a comma and
			// another digit.
			Assert.DoesNotMatch(@"\d,\d", sql);
			// Dates are written month/day/year with the invariant culture, followed by a space
			// before the time part.
			Assert.Contains("CONVERT(DATETIME, '" + DateTime.Today.ToString("MM/dd/yyyy ", CultureInfo.InvariantCulture), sql);
			Assert.Contains("Discounts       = 7", sql);
			Assert.Equal(2, Regex.Matches(sql, @"INSERT INTO \[customer\]").Count);
			Assert.Equal(3, Regex.Matches(sql, @"INSERT INTO \[campaign\]").Count);
			Assert.Equal(7, Regex.Matches(sql, @"INSERT INTO \[creative\]").Count);
			// 14 is two property values for each of the 7 creatives.
			Assert.Equal(14, Regex.Matches(sql, @"INSERT INTO \[creative_property_value\]").Count);
			Assert.Equal(2, Regex.Matches(sql, @"INSERT INTO \[Page_Group\]").Count);
			Assert.Equal(2, Regex.Matches(sql, @"INSERT INTO \[target_group\]").Count);
			Assert.Equal(7, Regex.Matches(sql, @"INSERT INTO \[campaign_item\]").Count);
			Assert.Equal(7, Regex.Matches(sql, @"INSERT INTO \[order_discount\]").Count);
			// The seventh discount's identity goes into its own numbered variable, so there is one
			// variable per discount.
			Assert.Contains("SELECT @@i_orderdisount_id7 = @@identity", sql);
			// Without /cleanup the script has no delete statements, and with /nopop no table gets
			// a row.
			Assert.DoesNotContain("delete from", sql);
			foreach (string table in StandIn.Tables)
				Assert.Equal(0, db.Count(table));
		}

		[Fact]
		public void CleanupEmptiesTheTablesFirstAndHeadsTheScript()
		{
			db.Reset(Expressions);
			// The first run fills the tables, so the counts after the second run show that
			// /cleanup removed those rows before inserting new ones.
			Assert.Equal(0, Run(Small).ExitCode);
			string file = Path.GetTempFileName();
			Assert.Equal(0, Run(" /customers:1 /campaigns:1 /discounts:1 /pagegroups:1 /targetgroups:1 /cleanup /sql:" + file).ExitCode);
			string sql = File.ReadAllText(file);
			File.Delete(file);
			Assert.Equal(1, db.Count("customer"));
			Assert.Equal(1, db.Count("campaign_item"));
			// 2 is the two property values of the single creative.
			Assert.Equal(2, db.Count("creative_property_value"));
			Assert.Equal(1, db.Count("page_group"));
			// The delete statements follow the cleanup banner and begin with target and then
			// page_group_xref, the first two names in StandIn.Tables.
			Assert.Matches(@"Cleanup the existing data \**/\s+delete from \[target\]\s+delete from \[page_group_xref\]", sql);
			Assert.True(sql.IndexOf("delete from [customer]") < sql.IndexOf("Create customer(s)"));
		}

		[Fact]
		public void NoCampaignsExpressionIsAnError()
		{
			// Only a CATALOG expression is present, so there is no CAMPAIGNS expression to target.
			db.Reset("(4, 'CATALOG')");
			Tool t = Run(Small);
			Assert.Equal(1, t.ExitCode);
			Assert.Contains("No Target expression can be found.", t.Error);
		}

		/// <summary>
		/// PaintWatch records the text of a DiscGenStatus label each time a message with code
		/// 0x000F reaches it; the EndsWith check skips the same text arriving twice in a row, so
		/// each stage is listed once.
		/// </summary>
		class PaintWatch : IMessageFilter
		{
			public string Texts = "";

			public bool PreFilterMessage(ref Message m)
			{
				Control c = Control.FromHandle(m.HWnd);
				if (m.Msg == 0x000F && c is Label && c.Parent is DiscGenStatus && !Texts.EndsWith(c.Text + "|"))
					Texts += c.Text + "|";
				// Returning false passes the message on, so the window still handles it.
				return false;
			}
		}

		[Fact]
		public void StatusWindowPaintsEachStageAndClosesAlsoOnFailure()
		{
			db.Reset(Expressions);
			PaintWatch watch = new PaintWatch();
			Application.AddMessageFilter(watch);
			// DataGen runs in this process rather than through Tool, so the message filter sees
			// its window; the filter only sees messages that the window's Repaint pumps with
			// DoEvents.
			new DataGen(db.ConnStr, db.ConnStr, 1, 1, 1, 1, 1, 20, 15, 5, 4, 4, 10, 70, 50, 50, null, true, false).Run();
			Assert.Equal("Initialize....|Create customers and campaigns....|Create discounts....|", watch.Texts);
			// An empty OpenForms means the status window was closed when Run returned.
			Assert.Empty(Application.OpenForms);

			watch.Texts = "";
			db.Reset("(4, 'CATALOG')");
			Assert.Throws<Microsoft.CommerceServer.Test.CampGen.MSCampException>(delegate {
				// This run differs from the first only in its last argument, and its stages
				// include the cleanup of the campaign database; it throws once it finds no
				// CAMPAIGNS expression.
				new DataGen(db.ConnStr, db.ConnStr, 1, 1, 1, 1, 1, 20, 15, 5, 4, 4, 10, 70, 50, 50, null, true, true).Run(); });
			// The filter is removed before the asserts.
			Application.RemoveMessageFilter(watch);
			Assert.Equal("Initialize....|Clean up the campaign database....|", watch.Texts);
			// The window is closed even though Run threw.
			Assert.Empty(Application.OpenForms);
		}
	}
}
