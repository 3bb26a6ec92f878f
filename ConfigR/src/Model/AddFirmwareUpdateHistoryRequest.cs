/*
 * Record of one firmware update attempt on an appliance: start and finish times, the firmware
 * file, versions before and after, whether it succeeded, and extra free-text detail.
 */
using System;

namespace ConfigR.Model
{
    public class AddFirmwareUpdateHistoryRequest
    {
        public string ApplianceId { get; set; }
        public DateTime DateStarted { get; set; }
        public DateTime DateFinished { get; set; }
        public string FirmwareFileName { get; set; }
        public string StartingFirmwareVersion { get; set; }
        public string FinishingFirmwareVersion { get; set; }
        public bool Success { get; set; }
        public string ExtraInfo { get; set; }
    }
}
