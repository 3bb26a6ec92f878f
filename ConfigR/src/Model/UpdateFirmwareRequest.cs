/*
 * Carries an appliance id and the firmware version it should move to.
 */
namespace ConfigR.Model
{
    public class UpdateFirmwareRequest
    {
        public string ApplianceId { get; set; }
        public string NewVersion { get; set; }
    }
}
