/*
 * Platform check for whether the phone has a torch.
 */
namespace ConfigR.Common.DependancyService
{
    public interface IDeviceConfiguration
    {

        bool HasTorch();
    }
}
