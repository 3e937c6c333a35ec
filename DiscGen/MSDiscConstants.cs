/*
 * Numeric codes written to the discount tables: offer types are 1 for dollar and 2 for percentage,
 * and condition basis is 1 for money and 2 for quantity, each with its bounds.
 */
using System.Data.SqlClient;
using Microsoft.CommerceServer.Test.CampGen;

namespace Microsoft.CommerceServer.Test.DiscGen
{
  public class MSDiscConstants
	{
    // Discount offer type
    public static int OfferType_MinVal = 1;
    public static int OfferType_MaxVal = 2;
        
    public static int OfferType_Dollar     = 1;
    public static int OfferType_Percentage = 2;

    // Condition basis
    public static int ConditionBasis_MinVal = 1;
    public static int ConditionBasis_MaxVal = 2;

    public static int ConditionBasis_Money   = 1;
    public static int ConditionBasis_Quatity = 2;
	}
}
