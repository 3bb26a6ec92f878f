/*
 * Possible outcomes of adding an appliance; Unsuccessful is zero, the default.
 */
namespace ConfigR.Common.Constants
{
	public enum EAddApplianceResult
	{
		Unsuccessful = 0,
		Successful,
		AlreadyAssignedToAnotherWallController,
		VerificationFailed
	}
}
