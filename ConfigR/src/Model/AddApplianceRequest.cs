/*
 * Request body that pairs a heater with a wall controller. It carries each device's id, security
 * code and friendly name plus a retry count, and is serialized with Json.NET.
 */
using Newtonsoft.Json;

namespace ConfigR.Model
{
    public class AddApplianceRequest
    {
        public string HeaterId { get; set; }
        public string WallControllerId { get; set; }
        public string HeaterSecurityCode { get; set; }
        public string WallControllerSecurityCode { get; set; }
        public string HeaterFriendlyName { get; set; }
        public string WallControllerFriendlyName { get; set; }
        public int RetryCount { get; set; }

        /// <summary>
        /// The full Appliance objects are kept alongside for local use but excluded from
        /// serialization, so only the string fields and RetryCount are sent.
        /// </summary>
        [JsonIgnore]
        public Appliance Heater { get; set; }
        [JsonIgnore]
        public Appliance WallController { get; set; }
    }
}
