/*
 * Appliance type names as string constants, used in ProductFaults' FaultAppliances lists.
 */
namespace ConfigR.Common.Constants
{
    public class EApplianceTypes
    {
        public const string WallController = "Wall Controller";
        public const string PLXE = "PLXE";
        public const string StorageHeater = "Storage Heater";
    }
}
