using System.IO;
using System.Linq;
using ConfigR.Common.DependancyService;
using MobileControls.Common.Utils;

namespace ConfigR.Droid.DependancyObjects
{
    /// <summary>
    /// Reports a rooted device: an su binary or the superuser app where rooting tools put them.
    /// Failures are logged and report the device as not compromised.
    /// </summary>
    public class DeviceSecurity : IDeviceSecurity
    {
        private static readonly string[] RootPaths =
        {
            "/system/app/Superuser.apk", "/sbin/su", "/system/bin/su", "/system/xbin/su", "/data/local/xbin/su",
            "/data/local/bin/su", "/system/sd/xbin/su", "/system/bin/failsafe/su", "/data/local/su", "/su/bin/su"
        };

        public bool HasDeviceBeenCompromised()
        {
            try
            {
                var compromised = RootPaths.Any(File.Exists);
                Logger.LogEvent("Device compromised: " + compromised, nameof(HasDeviceBeenCompromised), typeof(DeviceSecurity).ToString());
                return compromised;
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(HasDeviceBeenCompromised), typeof(DeviceSecurity).ToString());
                return false;
            }
        }
    }
}
