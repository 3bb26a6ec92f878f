/*
 * Bindable appliance model carrying a device's identity, keys, firmware version and product
 * parameters. Setting ApplianceType selects a FirmwareDetails variant that keeps a reference back
 * to this appliance, so the details read its live firmware version and BLE identifier.
 * FirmwareVersion is normalized and checked before it is stored, and several display properties
 * derive from the type string.
 */
using ConfigR.Model.BluetoothParameters;
using MobileControls.Common.Utils;
using MobileControls.Common.Validation;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace ConfigR.Model
{
    public class Appliance : ValidatableBase
    {
        private const string DefaultFirmwareVersion = "0.0";

        private string _applianceType;
        public string ApplianceId { get; set; }
        public string ApplianceType
        {
            get => _applianceType; set
            {
                _applianceType = value;
                // Builds the firmware details. Because GetFirmwareDetails fills FirmwareDetails
                // only while it is null, later type changes keep the first variant.
                GetFirmwareDetails();
            }
        }
        public string ApplianceModel { get; set; }
        public string ApplianceModelId { get; set; }
        private string _friendlyName;
        [Required]
        public string FriendlyName { get => _friendlyName; set => SetProperty(ref _friendlyName, value, nameof(FriendlyName)); }
        public string BleIdentifier { get; set; }
        public string SecurityCode { get; set; }
        private string _firmwareVersion;
        public string FirmwareVersion
        {
            // Falls back to "0.0" when nothing valid has been stored, so readers can always parse
            // it as a Version.
            get { return _firmwareVersion ?? DefaultFirmwareVersion; }
            set
            {
                // A single-component version such as "3" fails Version parsing, so ".0" is
                // appended first: "3" becomes "3.0", while "3.1.2" is left as is. A null value
                // skips this step.
                if (value?.Split('.').Length == 1)
                {
                    value = value + ".0";
                }

                // Null or unparseable values are logged and not stored, which leaves the previous
                // version in place.
                Version.TryParse(value, out Version myversion);
                if (myversion == null)
                {
                    Logger.LogEvent("Firmware Version number is an invalid format. Needs changing immediately");
                }
                else
                {
                    SetProperty(ref _firmwareVersion, value, nameof(FirmwareVersion));
                }

                // Raised on every set, whether or not the value was valid.
                RaisePropertyChanged(nameof(FirmwareDetails));
            }

        }
        public double RatedPower { get; set; }
        public byte[] AuthKey { get; set; }
        public byte[] EncKey { get; set; }
        public string ZoneId { get; set; }

        /// <summary>
        /// True whenever any zone id is set, including an empty string.
        /// </summary>
        public bool IsControlled => ZoneId != null;
        public bool IsWallController => ApplianceType == "Wall Controller";
        public bool IsStorageHeater => ApplianceType == "Storage Heater";
        public string ProductImage => ApplianceType == "Wall Controller" ? "gr_pername" : "gr_productname";
        public string ConnectedToProductImage => ApplianceType == "Wall Controller" ? "gr_connectedtoper" : "gr_connectedtoproduct";

        private FirmwareDetails _firmwareDetails;
        [JsonIgnore]
        public FirmwareDetails FirmwareDetails
        {
            get => _firmwareDetails;
            private set => _firmwareDetails = value;
        }

        private List<BluetoothParameter> _productModelBluetoothParams;
        public List<BluetoothParameter> ProductModelBluetoothParams
        {
            // Each read returns a new list without UnknownExpression entries, so edits to the
            // returned list never reach the stored one. It returns null if the list was never set.
            get => _productModelBluetoothParams?.Where(x => !(x is UnknownExpression)).ToList(); set
            {
                SetProperty(ref _productModelBluetoothParams, value, nameof(ProductModelBluetoothParams));
            }
        }

        public Guid? ReleaseGroupId { get; set; }
        public ToolkitBluetoothFirmware LatestBluetoothFirmware { get; set; }
        public List<ProductModelExtension> ProductModelExtensions { get; set; }

        /// <summary>
        /// Starts from the base FirmwareDetails and swaps in a subclass for the three known type
        /// strings. Any other type, including null, keeps the base class.
        /// </summary>
        private void GetFirmwareDetails()
        {
            FirmwareDetails firmwareDetails = new FirmwareDetails(this);

            switch (ApplianceType)
            {
                case "PLXE":
                    firmwareDetails = new PLXEFirmwareDetails(this);
                    break;

                case "Storage Heater":
                    firmwareDetails = new StorageHeaterFirmwareDetails(this);
                    break;

                case "Wall Controller":
                    firmwareDetails = new WallControllerFirmwareDetails(this);
                    break;
            }

            if (FirmwareDetails == null)
            {
                FirmwareDetails = firmwareDetails;
            }
        }

        public string SeriesIdentifier { get; set; }
        public bool HasSeriesIdentifier
        {
            get
            {
                // True only for a non-null, non-empty SeriesIdentifier.
                return string.IsNullOrEmpty(SeriesIdentifier) ? false : true;
            }
        }
        public string ProductHelpUrl { get; set; }
    }
}
