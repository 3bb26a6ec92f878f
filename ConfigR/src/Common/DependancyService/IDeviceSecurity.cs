/*
 * Platform check that returns whether the device appears compromised.
 */
namespace ConfigR.Common.DependancyService
{
    public interface IDeviceSecurity
    {
        bool HasDeviceBeenCompromised();

    }
}
