/*
 * Platform Bluetooth helpers. They remove or create a bond with a Plugin.BLE device, report its
 * bond state as EBondState, and request a permission asynchronously, returning a
 * Xamarin.Essentials PermissionStatus.
 */
using ConfigR.Common.Constants;
using Plugin.BLE.Abstractions.Contracts;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ConfigR.Common.DependancyService
{
    public interface IBluetoothExtension
    {
        void RemoveBond(IDevice device);

        Task<bool> CreateBond(IDevice device);

        EBondState GetBondState(IDevice device);

        Task<PermissionStatus> RequestPermissionAsync();
    }
}
