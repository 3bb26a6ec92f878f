/*
 * Bundles the parameters handled in a Bluetooth read or write pass with a string-keyed map of
 * failure types for the ones that failed.
 */
using ConfigR.Common.Constants;
using ConfigR.Model.BluetoothParameters;
using System.Collections.Generic;

namespace ConfigR.Model
{
    public class ReadWriteBluetoothParamsResult
    {
        public Dictionary<string, EFailedBLEReadWriteType> FailedParams { get; set; }
        public List<BluetoothParameter> BluetoothParameters { get; set; }
    }
}
