/*
 * Per-appliance firmware update settings: BLE pairing parameters, how to derive the identifier
 * used for over-the-air updates, and the text and flags shown at each update stage.
 * Appliance.GetFirmwareDetails picks the base class or one of three subclasses by appliance type.
 * Each subclass adjusts pairing settings or the OTA prefix in its constructor and overrides
 * GetStageForMode for some modes, handing the other modes to the base. All of them read the owning
 * Appliance through the reference passed in, so version checks see its current values.
 */
using ConfigR.Common;
using ConfigR.Common.Constants;
using ConfigR.Resx;
using Plugin.BLE.Abstractions;
using Version = System.Version;

namespace ConfigR.Model
{
    public class FirmwareDetails
    {
        public readonly Appliance Appliance;
        public readonly PairingType PairingType;
        public string OtaAppliancePrefix;
        public string OtaReplacedPrefix;

        public FirmwareDetails(Appliance appliance)
        {
            Appliance = appliance;

            // Base pairing defaults: firmware mode on, no RTC write, MTU 512 and high connection
            // interval. Subclass constructors change these after this runs, because PairingType is
            // a mutable object behind a readonly field.
            PairingType = new PairingType
            {
                IsWriteRtc = false,
                Firmware = true,
                MtuSize = 512,
                ConnectionInterval = ConnectionInterval.High
            };

            // With these defaults, GenerateOTAIdentifier swaps "AL" for "BL".
            OtaAppliancePrefix = "AL";
            OtaReplacedPrefix = "BL";
        }

        public bool IsInBootloaderMode { get; set; }

        /// <summary>
        /// Null when no latest firmware is known.
        /// </summary>
        public string NewFirmwareVersion => Appliance.LatestBluetoothFirmware?.Version;

        public bool HasNewFirmware
        {
            get
            {
                // With no known latest firmware, there is never an update.
                if (Appliance.LatestBluetoothFirmware == null) return false;

                // FirmwareVersion falls back to "0.0" and stores only parseable values, so this
                // parse succeeds. The latest version string throws here when it is null or not a
                // valid version.
                var applianceVersion = new Version(Appliance.FirmwareVersion);
                var latestFirmwareVersion = new Version(Appliance.LatestBluetoothFirmware?.Version);

                // Only major and minor are compared, and any difference counts, even when the
                // latest version is older. Appliance 2.3 against 2.3.5 gives false; against 2.4 or
                // 2.2 it gives true.
                return applianceVersion.Major != latestFirmwareVersion.Major || applianceVersion.Minor != latestFirmwareVersion.Minor;
            }
        }

        /// <summary>
        /// The returned stage carries the requested mode. Ready and Inprogress also get a heading,
        /// text, image and visibility flags. Complete only sets CleanUp, and the remaining modes
        /// return just the mode with everything else unset.
        /// </summary>
        public virtual FirmwareStage GetStageForMode(EFirmwareUpdateState mode)
        {
            var stage = new FirmwareStage
            {
                Mode = mode,
            };

            switch (mode)
            {
                case EFirmwareUpdateState.LocationRequired:
                    break;

                case EFirmwareUpdateState.BluetoothSwitchedOff:
                    break;

                case EFirmwareUpdateState.Ready:
                    // The base Ready text uses the storage heater heading, so appliance types
                    // without an override show it as well.
                    stage.Heading = LanguageResources.StorageHeaterProductUpdate;
                    stage.SubHeading = LanguageResources.ProductUpdateAvailable;
                    stage.Description = LanguageResources.ProductUpdateDescription1 + "\n\n" + LanguageResources.ProductUpdateDescription2;
                    stage.Image = "gr_otp_plx_yes";
                    stage.ShowVersions = true;
                    stage.ShowNavigation = true;
                    stage.ShowRefreshing = false;
                    stage.ShowCancel = false;
                    break;

                case EFirmwareUpdateState.Inprogress:
                    stage.Heading = LanguageResources.FirmwareUpdate;
                    stage.SubHeading = LanguageResources.UpdatingFirmware;
                    stage.Description = LanguageResources.FirmwareWarning;
                    stage.Image = "gr_otp_plx_yes";
                    stage.ShowVersions = false;
                    stage.ShowNavigation = false;
                    stage.ShowRefreshing = true;
                    stage.ShowCancel = true;
                    break;

                case EFirmwareUpdateState.Complete:
                    stage.CleanUp = true;
                    break;

                case EFirmwareUpdateState.AppUpdateRequired:
                    break;
            }
            return stage;
        }

        /// <summary>
        /// The base returns the BLE identifier unchanged; storage heaters and unknown types keep
        /// this behavior.
        /// </summary>
        public virtual string GetOTABleIdentifier()
        {
            return Appliance.BleIdentifier;
        }
        /// <summary>
        /// Replaces every occurrence of OtaAppliancePrefix with OtaReplacedPrefix, then strips a
        /// fixed tag literal. With the base prefixes, "AL1234" becomes "BL1234"; for a wall
        /// controller, "WC1234" becomes "BL1234". A null identifier throws.
        /// </summary>
        public string GenerateOTAIdentifier(string bleIdentifier)
        {
            var newBleIdentifier = bleIdentifier.Replace(OtaAppliancePrefix, OtaReplacedPrefix);
            return newBleIdentifier.Replace("<Brisaro>", string.Empty);
        }
    }

    /// <summary>
    /// PLXE variant: its own Ready heading, and an OTA identifier derived through
    /// GenerateOTAIdentifier with the "AL" prefix.
    /// </summary>
    public class PLXEFirmwareDetails : FirmwareDetails
    {
        public PLXEFirmwareDetails(Appliance appliance) : base(appliance)
        {
            OtaAppliancePrefix = "AL";
        }
        /// <summary>
        /// Only Ready is overridden, with the PLXE product heading. Every other mode falls through
        /// to the base.
        /// </summary>
        public override FirmwareStage GetStageForMode(EFirmwareUpdateState mode)
        {
            switch (mode)
            {
                case EFirmwareUpdateState.Ready:
                    return new FirmwareStage
                    {
                        Heading = LanguageResources.PLXEncProductUpdate,
                        SubHeading = LanguageResources.ProductUpdateAvailable,
                        Description = LanguageResources.ProductUpdateDescription1 + "\n\n" + LanguageResources.ProductUpdateDescription2,
                        Image = "gr_otp_plx_yes",
                        ShowVersions = true,
                        ShowNavigation = true,
                        ShowRefreshing = false,
                        ShowCancel = false
                    };
                default:
                    return base.GetStageForMode(mode);
            }
        }

        public override string GetOTABleIdentifier()
        {
            return GenerateOTAIdentifier(Appliance.BleIdentifier);
        }
    }

    /// <summary>
    /// Storage heater variant: keeps the base pairing values and the unchanged BLE identifier for
    /// OTA, and overrides the Ready and Inprogress stages.
    /// </summary>
    public class StorageHeaterFirmwareDetails : FirmwareDetails
    {
        public StorageHeaterFirmwareDetails(Appliance appliance) : base(appliance)
        {
            PairingType.MtuSize = 512;
        }

        public override FirmwareStage GetStageForMode(EFirmwareUpdateState mode)
        {
            switch (mode)
            {
                case EFirmwareUpdateState.Ready:
                    return new FirmwareStage
                    {
                        Heading = LanguageResources.StorageHeaterProductUpdate,
                        SubHeading = LanguageResources.ProductUpdateAvailable,
                        Description = LanguageResources.ProductUpdateDescription1 + "\n\n" + LanguageResources.ProductUpdateDescription2,
                        Image = "gr_otp_plx_yes",
                        ShowVersions = true,
                        ShowNavigation = true,
                        ShowRefreshing = false,
                        ShowCancel = false
                    };
                case EFirmwareUpdateState.Inprogress:
                    return new FirmwareStage
                    {
                        Heading = LanguageResources.FirmwareUpdate,
                        SubHeading = LanguageResources.UpdatingFirmware,
                        Description = LanguageResources.FirmwareWarning,
                        Image = "gr_otp_plx_yes",
                        ShowVersions = false,
                        ShowNavigation = false,
                        ShowRefreshing = true,
                        ShowCancel = true
                    };
                default:
                    return base.GetStageForMode(mode);
            }
        }
    }

    /// <summary>
    /// Wall controller variant: a normal connection interval instead of high, "WC" as the prefix
    /// replaced by "BL", and the wall controller heading and image for the Ready and Inprogress
    /// stages.
    /// </summary>
    public class WallControllerFirmwareDetails : FirmwareDetails
    {
        public WallControllerFirmwareDetails(Appliance appliance) : base(appliance)
        {
            PairingType.MtuSize = 512;
            PairingType.ConnectionInterval = ConnectionInterval.Normal;
            OtaAppliancePrefix = "WC";
        }

        public override FirmwareStage GetStageForMode(EFirmwareUpdateState mode)
        {
            switch (mode)
            {
                case EFirmwareUpdateState.Ready:
                    return new FirmwareStage
                    {
                        Heading = LanguageResources.WallControllerProductUpdate,
                        SubHeading = LanguageResources.ProductUpdateAvailable,
                        Description = LanguageResources.ProductUpdateDescription1 + "\n\n" + LanguageResources.ProductUpdateDescription2,
                        Image = "gr_pername",
                        ShowVersions = true,
                        ShowNavigation = true,
                        ShowRefreshing = false,
                        ShowCancel = false
                    };
                case EFirmwareUpdateState.Inprogress:
                    return new FirmwareStage
                    {
                        Heading = LanguageResources.FirmwareUpdate,
                        SubHeading = LanguageResources.UpdatingFirmware,
                        Description = LanguageResources.FirmwareWarning,
                        Image = "gr_pername",
                        ShowVersions = false,
                        ShowNavigation = false,
                        ShowRefreshing = true,
                        ShowCancel = true
                    };
                default:
                    return base.GetStageForMode(mode);
            }
        }

        public override string GetOTABleIdentifier()
        {
            return GenerateOTAIdentifier(Appliance.BleIdentifier);
        }
    }
}
