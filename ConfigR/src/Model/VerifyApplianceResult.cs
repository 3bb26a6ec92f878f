/*
 * Carries a numeric result code, the matched appliance and an email address from verification.
 */
namespace ConfigR.Model
{
    public class VerifyApplianceResult
    {
        public int ResultCode { get; set; }
        public Appliance ApplianceDetails { get; set; }
        public string EmailAddress { get; set; }
    }
}
