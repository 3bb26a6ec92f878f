/*
 * Defines the common base for every Bluetooth-backed setting. Each subclass passes its
 * characteristic UUID, short id, service UUID, byte size and read/write/profile/diagnostic flags
 * to the constructor, and implements the two byte conversion methods. Value ties those methods
 * together: setting it calls SetObjectFromBytes and reading it calls GetBytesFromObject, including
 * during JSON deserialization and serialization. The JSON converter uses BluetoothParamId as the
 * discriminator to pick the concrete subclass. Records whose id is not listed come back as
 * UnknownExpression.
 */
using MobileControls.Common.Validation;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Threading;
using JsonSubTypes;
using Plugin.BLE.Abstractions.Contracts;
using System;

namespace ConfigR.Model.BluetoothParameters
{
    // Each KnownSubType string must match the id that subclass passes to the base constructor.
    // Otherwise its saved JSON is rebuilt as the fallback type instead of its own class.
    [JsonConverter(typeof(JsonSubtypes), "BluetoothParamId")]
    [JsonSubtypes.KnownSubType(typeof(SetRtcParameter), "00000006-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SetRtcWithSecondsParameter), "00000106-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SetbackParameter), "00001016-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(HeatingModeParameter), "00001001-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(OpenWindowDetectionParameter), "00001007-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(PreEmptiveHeatingParameter), "00001008-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(RfCommsParameter), "0000100C-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SoundParameter), "00000005-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SlaveDeviceParameter), "0000101D-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(AdditionalChargeParameter), "0000101E-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ChargeTimesParameter), "0000101C-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(CurrentSetTemperatureParameter), "00001023-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(AwayModeParameter), "0000102A-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(AdvanceHeatingParameter), "0000100D-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ScheduleAndSetTemperatureParameter), "00001002-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(FunctionRuleParameter), "00001037-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(RunbackParameter), "00001017-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(RunbackTimeParameter), "00001027-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(RunbackSetpointParameter), "00001028-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SetpointRangeParameter), "00001006-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SpConfigParameter), "00001019-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(TemperatureUnitParameter), "00001005-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(FactoryResetParameter), "00001030-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(ErrorStatusParameter), "00001011-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(TemperatureSensorParameter), "00000008-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(PowerLoadingParameter), "0000000A-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(TracParameter), "00000002-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SwVersionParameter), "00002001-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(OtaEnableParameter), "0000100E-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(CommandParameter), "00060001-F8CE-11E4-ABF4-0002A5D5C51C")]
    [JsonSubtypes.KnownSubType(typeof(SecurityParameter), "00001033-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.KnownSubType(typeof(SlaveInfoParameter), "00001034-0000-1000-8000-00805F9B34FB")]
    [JsonSubtypes.FallBackSubType(typeof(UnknownExpression))]
    public abstract class BluetoothParameter : ValidatableBase
    {
        // Left for subclasses to create and cancel. It is excluded from JSON and never set in this
        // class.
        [JsonIgnore]
        protected CancellationTokenSource cancellationTokenSource;

        // ParameterSize is the exact payload length that subclasses check before decoding. The
        // optional flags default to a readable, writable profile parameter that is not diagnostic.
        public BluetoothParameter(string bluetoothParamId, string parameterId16Bit, string serviceId, short parameterSize, bool isReadable = true, bool isWriteable = true, bool isProfileParam = true, bool isDiagnosticParam = false)
        {
            BluetoothParamId = bluetoothParamId;
            ParameterId16Bit = parameterId16Bit;
            ServiceId = serviceId;
            IsReadable = isReadable;
            IsWriteable = isWriteable;
            ParameterSize = parameterSize;

            IsProfileParam = isProfileParam;
            IsDiagnosticParam = isDiagnosticParam;
        }

        /// <summary>
        /// For records with no fixed id (UnknownExpression).
        /// </summary>
        protected BluetoothParameter()
        {
        }

        // Links the parameter to a toolkit profile. Unlike the descriptor properties below, it is
        // settable and serialized.
        public Guid ProfileId { get; set; }

        public string BluetoothParamId { get; }

        // Serialized in JSON as the encoded payload, so saving and restoring a parameter always
        // passes through the subclass byte conversions. In the subclasses shown, a payload of the
        // wrong length leaves the properties at their defaults.
        public byte[] Value { get => GetBytesFromObject(); set => SetObjectFromBytes(value); }

        // The descriptor values from here down are fixed by the subclass constructor and kept out
        // of JSON.
        [JsonIgnore]
        public string ParameterId16Bit { get; }

        [JsonIgnore]
        public string ServiceId { get; }

        [JsonIgnore]
        public bool IsReadable { get; }

        [JsonIgnore]
        public bool IsWriteable { get; }

        [JsonIgnore]
        public short ParameterSize { get; }

        [JsonIgnore]
        public bool IsProfileParam { get; }

        [JsonIgnore]
        public bool IsDiagnosticParam { get; }

        // The characteristic found on the connected device for this parameter. It is runtime-only
        // and not serialized.
        [JsonIgnore]
        public ICharacteristic DiscoveredCharacteristic { get; set; }

        // Implementations decode a device or stored payload into properties. GetBytesFromObject
        // must produce the same byte layout in reverse.
        public abstract void SetObjectFromBytes(byte[] data);
        public abstract byte[] GetBytesFromObject();

        // Returns a new empty list on each call. Subclasses can override it to list payload
        // indexes for the sanity check to skip.
        public virtual List<int> SanityCheckIgnoreIndexes()
        {
            return new List<int>();
        }
    }
}
