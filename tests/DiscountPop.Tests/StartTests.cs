/*
 * Runs DiscountPop.exe through Tool with bad input: an unreachable campaign database exits with 1
 * and its message, and an unknown option exits with 2 and the usage text.
 */
using Xunit;

namespace DiscountPop.Tests
{
	public class StartTests
	{
		[Fact]
		public void UnreachableCampaignDatabaseExitsOneWithItsMessage()
		{
			Tool t = Tool.Run("/campconn:\"Data Source=127.0.0.1," + StandIn.FreePort() + ";User ID=sa;Password=x;Connect Timeout=3\"");
			Assert.Equal(1, t.ExitCode);
			Assert.Contains("Can't connect to Campaign database.", t.Error);
		}

		[Fact]
		public void UnknownOptionExitsTwoWithUsage()
		{
			Tool t = Tool.Run("/customers:1 /colour:red");
			Assert.Equal(2, t.ExitCode);
			Assert.StartsWith("usage: DiscountPop [/campconn:CONN]", t.Error);
		}
	}
}
