/*
 * Reports whether the device has a camera flash by asking the package manager of
 * MainActivity.Instance. Any exception, such as the instance not being set yet, yields false.
 */
using ConfigR.Common.DependancyService;

namespace ConfigR.Droid.DependancyObjects
{
    public class DeviceConfiguration : IDeviceConfiguration
    {
        public bool HasTorch()
        {
            try
            {
                return MainActivity.Instance.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCameraFlash);
            }
            catch
            {
                return false;
            }
        }
    }
}
