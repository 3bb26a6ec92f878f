// Stand-in for the MobileControls exception types (MobileControls.Common.Utils) thrown and caught by the app's
// API clients, BLE service and sign-in code. Each carries a message only.
using System;

namespace MobileControls.Common.Utils
{
    public class NoInternetException : Exception { public NoInternetException(string message) : base(message) { } }
    public class TokenFetchException : Exception { public TokenFetchException(string message) : base(message) { } }
    public class NoAccessException : Exception { public NoAccessException(string message) : base(message) { } }
    public class ItemNoLongerExistsException : Exception { public ItemNoLongerExistsException(string message) : base(message) { } }
    public class DeviceDidNotReplyException : Exception { public DeviceDidNotReplyException(string message) : base(message) { } }
    public class GeneralApiClientException : Exception { public GeneralApiClientException(string message) : base(message) { } }
    public class SystemBrowserNotAvailableException : Exception { public SystemBrowserNotAvailableException(string message) : base(message) { } }
    public class DeviceNotConnectedException : Exception { public DeviceNotConnectedException(string message) : base(message) { } }
    public class CharacteristicFailedWriteException : Exception { public CharacteristicFailedWriteException(string message) : base(message) { } }
    public class CharacteristicsNotDiscovered : Exception { public CharacteristicsNotDiscovered(string message) : base(message) { } }
    public class CouldNotDiscoverServicesException : Exception { public CouldNotDiscoverServicesException(string message) : base(message) { } }
    public class RefreshServicesException : Exception { public RefreshServicesException(string message) : base(message) { } }
    public class PeerRemovedBondException : Exception { public PeerRemovedBondException(string message) : base(message) { } }
    public class MtuTimeoutException : Exception { public MtuTimeoutException(string message) : base(message) { } }
    public class BluetoothNotSwitchedOnException : Exception { public BluetoothNotSwitchedOnException(string message) : base(message) { } }
}
