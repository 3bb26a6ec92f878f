/*
 * Carries a heater id and the email address that ownership is transferred to.
 */
namespace ConfigR.Model
{
    public class TransferOwnershipRequest
    {
        public string HeaterId { get; set; }
        public string EmailAddress { get; set; }
    }
}
