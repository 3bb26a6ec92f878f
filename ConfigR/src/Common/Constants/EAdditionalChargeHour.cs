/*
 * Extra charge hours from zero to seven; each member's value equals its hour count.
 */
namespace ConfigR.Common.Constants
{
	public enum EAdditionalChargeHour
	{
		ZeroHours = 0,
		OneHours,
		TwoHours,
		ThreeHours,
		FourHours,
		FiveHours,
		SixHours,
		SevenHours
	}
}
