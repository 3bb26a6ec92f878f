/*
 * Result of adding an appliance: a numeric result code and the returned toolkit appliance details.
 */
namespace ConfigR.Model
{
    public class AddApplianceResult
    {
        public int ResultCode { get; set; }
        public ToolkitAppliance ApplianceDetails { get; set; }
    }
}
