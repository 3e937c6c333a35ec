/*
 * Shared marker values and code tables for the campaign classes. CampUndefined (-1) and
 * CampDateUndefined (DateTime.MinValue) mean "not set" in every constructor and DBValidate, so no
 * real id, code or date may take those values. The integer codes are sent unchanged as stored
 * procedure parameters.
 */
using System;

namespace Microsoft.CommerceServer.Test.CampGen
{
	// Class for CampGen to hold constants
	public class MSCampConstants
	{
		// constants

		// value for undefined type
		public static int CampUndefined = -1;

		//value for undefined date
		public static System.DateTime CampDateUndefined = DateTime.MinValue;

		// industry types (used for customer only)
		public static int Industry_Aviation = 1;
		public static int Industry_Clothing = 2;
		public static int Industry_ComputerHardware = 3;
		public static int Industry_ComputerSoftware = 4;
		public static int Industry_ComputerServices = 5;

		// customer type
        public static int CustomerType_Self = 1;
		public static int CustomerType_Advertiser = 2;
		public static int CustomerType_Agency = 3;

		// campaign events
		public static int CampaignEvent_Request = 0;
		public static int CampaignEvent_Click = 1;

		// campaign item types
		public static int CampaignItemType_Ad = 0;
		public static int CampaignItemType_Discount = 1;
		/// <summary>
		/// Item type codes 0 to 2 are indexes into CampaignItemGuidType below, so their order must
		/// match that array's order.
		/// </summary>
		public static int CampaignItemType_DirectMail = 2;

		// campaign item GUID type
		public static Guid[] CampaignItemGuidType = 
			new Guid[]	{
							new Guid(0xce293a16, 0x4fad, 0x4578, 0x91, 0x84, 0x07, 0x16, 0x97, 0x15, 0x79, 0xf5),
							new Guid(0x2a8b3b50, 0x7fb5, 0x43da, 0xbc, 0x90, 0xdf, 0x6f, 0xab, 0x03, 0xf8, 0x73),
							new Guid(0xd9170748, 0xfbbd, 0x4749, 0xa3, 0x01, 0x60, 0x15, 0xd5, 0xbe, 0xe5, 0x5d)
						};

		// target action
		public static int TargetAction_MinVal = 0;
		public static int TargetAction_MaxVal = 4;
		public static int TargetAction_Target = 0;
		public static int TargetAction_Require = 1;
		public static int TargetAction_Exclude = 2;
		public static int TargetAction_Sponsor = 3;
	}
}
