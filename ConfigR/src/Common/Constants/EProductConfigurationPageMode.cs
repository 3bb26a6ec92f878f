/*
 * Says whether configuration loads from a server profile or from the appliance.
 */
namespace ConfigR.Common.Constants
{
    public enum EProductConfigurationPageMode
    {
        FromServerProfile,
        FromApplianceProfile
    }
}
