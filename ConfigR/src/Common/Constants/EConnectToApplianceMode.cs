namespace ConfigR.Common.Constants
{
    public enum EConnectToApplianceMode
    {
        /// <summary>
        /// Chooses how a connection attempt behaves when it fails and whether cloud data may
        /// change.
        /// </summary>
        Normal,     //first connect and discovery in cloud for new devices - it may update heater ids in heater linker table                   
        Reconnect,  //try to connect in cloud for previously discovered device. Need to abort if fails, because it lose the synced somehow.
        Firmware    //establish connection to device for FOTA mode. Only reconnect if fails.
    }
}
