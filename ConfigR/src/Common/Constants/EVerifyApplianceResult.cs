/*
 * Appliance verification outcomes, numbered implicitly from NotValid at 0 to
 * ApplianceAlreadyLinkedToWallController at 4.
 */
namespace ConfigR.Common.Constants
{
    public enum EVerifyApplianceResult
    {    
        NotValid,
        Valid,
        AlreadyAdded,
        ApplianceClaimedByAnotherUser,
        ApplianceAlreadyLinkedToWallController
    }
}
