/*
 * Display settings for one firmware update stage as built by FirmwareDetails.GetStageForMode:
 * texts, image, mode, flags for which controls are visible, and a CleanUp flag that the base sets
 * for Complete.
 */
using ConfigR.Common.Constants;

namespace ConfigR.Model
{
    public class FirmwareStage
    {
        public string Heading { get; set; }
        public string SubHeading { get; set; }
        public string Description { get; set; }
        public EFirmwareUpdateState Mode { get; set; }
        public string Image { get; set; }
        public bool ShowVersions { get; set; }
        public bool ShowNavigation { get; set; }
        public bool ShowRefreshing { get; set; }
        public bool ShowCancel { get; set; }
        public bool CleanUp { get; set; }
    }
}
