/*
 * Builds the catalogue of product faults the app can show. Each entry holds an id, a localized
 * title and description, the appliance types it applies to, and an ordered list of resolution
 * steps. Everything is built in the constructor, which reads App.UserIsService while building each
 * entry to choose between the service and installer texts and step lists. The chosen strings are
 * fixed into the instance at that moment, so a later change to App.UserIsService is seen only by a
 * new instance. The individual faults are public fields and are also gathered into
 * AllProductFaults.
 */
using System.Collections.Generic;
using ConfigR.Model;
using ConfigR.Resx;

namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Holds no state beyond these fields; all of them are assigned in the constructor, and none is
    /// left null when it returns.
    /// </summary>
    public class ProductFaults
    {
        /// <summary>
        /// Holds all fourteen fault fields, each once, with Fault_Unknown last. Its order comes
        /// from the list at the end of the constructor, not from the field order here.
        /// </summary>
        public List<ProductFault> AllProductFaults;
        /// <summary>
        /// Each fault field below is assigned exactly once, in the constructor, to a new entry.
        /// </summary>
        public ProductFault Fault_CCSignalFailure;
        public ProductFault Fault_ChargeTimeFailure;
        public ProductFault Fault_CoreThermistorFailure;
        public ProductFault Fault_ExecessiveRoomTemp;
        public ProductFault Fault_FanFailure;
        public ProductFault Fault_HeatDisabled;
        public ProductFault Fault_LcdOverheat;
        public ProductFault Fault_LcdThermistorFailure;
        public ProductFault Fault_OpenWindowDetected;
        public ProductFault Fault_RoomSensorFailure;
        public ProductFault Fault_SerialCommsFailure;
        public ProductFault Fault_TimelossFailure;
        public ProductFault Fault_Unknown;
        public ProductFault Fault_WirelessCommsFailure;

        /// <summary>
        /// Where the user type matters, the description uses App.UserIsService ? service :
        /// installer, and the step list uses !App.UserIsService ? installer : service. Both select
        /// the same user type despite the flipped test. Three entries ignore the user type for
        /// their description: excessive room temperature, heat disabled and unknown.
        /// AllProductFaults is filled last, after every field is assigned, so it holds no null
        /// entries.
        /// </summary>
        public ProductFaults()
        {
            // Applies to storage heaters only. The description depends on the user type, but both
            // user types get the same three steps. These check the central charge controller and
            // the signal wiring, then call support if the fault persists.
            Fault_CCSignalFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_CCSIGNAL_FAILURE,
                Title = LanguageResources.Error_ChargeControllerFailureTitle,
                Description = (App.UserIsService ? LanguageResources.Error_ChargeControllerFailureServiceDesc : LanguageResources.Error_ChargeControllerFailureInstallerDesc),
                FaultAppliances = new List<string>() { EApplianceTypes.StorageHeater },               
                FaultSolutionDetail = new List<string>() {
                        LanguageResources.Resolution_CheckCentralChargeController,
                        LanguageResources.Resolution_CheckSignalWiring,
                        LanguageResources.Resolution_IfFaultPersistsCallTechnicalSupportForFurtherGuidance
                }
            };

            // Built like the charge controller entry: storage heaters only, a description chosen
            // by user type, and one shared list of three steps. The steps check the off-peak
            // connection and the charge periods before calling support.
            Fault_ChargeTimeFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_CHARGE_TIMES_FAILURE,
                Title = LanguageResources.Error_ChargeTimeFailureTitle,
                Description = (App.UserIsService ? LanguageResources.Error_ChargeTimeFailureServiceDesc : LanguageResources.Error_ChargeTimeFailureInstallerDesc),
                FaultAppliances = new List<string>() { EApplianceTypes.StorageHeater },
                FaultSolutionDetail = new List<string>() {
                        LanguageResources.Resolution_CheckHeaterIsConnectedToOffpeak,
                        LanguageResources.Resolution_CheckChargePeriodsHaveBeenSet,
                        LanguageResources.Resolution_IfFaultPersistsCallTechnicalSupportForFurtherGuidance
                }
            };

            // Storage heaters only. Installers get a single step, calling technical support.
            // Service users get four steps, running from checking the core sensor's connection to
            // the PCB through diagnostics and an open-circuit check to replacing the sensor.
            Fault_CoreThermistorFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_CORE_THERMISTOR_FAILURE,
                Title = LanguageResources.Error_CoreSensorFaultTitle,
                Description = (App.UserIsService ? LanguageResources.Error_CoreSensorFaultServiceDescription : LanguageResources.Error_CoreSensorFaultInstallerDescription),
                FaultAppliances = new List<string>() { EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                          !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_CallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.Resolution_CheckTheCoreSensorConnectionToThePCB, LanguageResources.Resolution_RunDiagnosticsAndCheckIfCoreSensorIsDamaged, LanguageResources.Resolution_ConfirmTheCoreSensorIsNotOpenCircuit, LanguageResources.Resolution_DisconnectAndReplaceCoreSensor }
                            )
            };

            // Has one description for both user types and applies to PLXE and storage heaters.
            // Installers get three ventilation, covering and grille checks. Service users get
            // seven steps that add clearing fluff and checking, testing and replacing the room
            // sensor. For example, with App.UserIsService true, FaultSolutionDetail has seven
            // entries; otherwise it has three.
            Fault_ExecessiveRoomTemp = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_EXCESSIVEROOMTEMP_FAILURE,
                Title = LanguageResources.Error_RoomTemperatureAbnoramllyHighTitle,
                Description = LanguageResources.Error_RoomTemperatureAbnoramllyHighDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() {
                                    LanguageResources.Resolution_EnsureSufficentVentilationAroundTheOutsideOfTheProduct,
                                    LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                    LanguageResources.Resolution_EnsureThatTheOutletGrilleIsNotBlocked
                                }
                                : new List<string>() {
                                    LanguageResources.ResolutionConfirmAppropriateVentilationAroundProduct,
                                    LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                    LanguageResources.Resolution_DismantleTheProductAndCheckForAndClearAnyFluff,
                                    LanguageResources.Resolution_CheckTheRoomSensorConnectionToThePCBIsIntact,LanguageResources.Resolution_RunDiagnosticsAndCheckIfSensorIsDamaged,
                                    LanguageResources.Resolution_ConfirmTheRoomSensorIsNotOpenCircuit,
                                    LanguageResources.Resolution_DisconnectAndReplaceRoomSensor
                                }
                            )

            };

            // Storage heaters only. Both step lists have four entries and share the covering
            // check. The installer list ends with calling support, while the service list ends
            // with diagnosing, dismantling and replacing the fan.
            Fault_FanFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_FAN_FAILURE,
                Title = LanguageResources.Error_FanFaultTitle,
                Description = App.UserIsService ? LanguageResources.Error_FanFaultServiceDescription : LanguageResources.Error_FanFaultInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_EnsureSufficentVentilationAroundTheOutsideOfTheProduct, LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                LanguageResources.Resolution_EnsureThatTheOutletGrilleIsNotBlocked, LanguageResources.Resolution_IfFaultPersistsCallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.ResolutionConfirmAppropriateVentilationAroundProduct, LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                LanguageResources.Resolution_DismantleTheProductAndCheckForAndClearAnyFluff, LanguageResources.Resolution_DiagnoseDismantleAndReplaceTheFan }
                            )
            };

            // Applies to PLXE and storage heaters, with the same description and a single key-lock
            // or pin-lock step for every user type.
            Fault_HeatDisabled = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_HEAT_DISABLED,
                Title = LanguageResources.Error_HeatDisabledTitle,
                Description = LanguageResources.Error_HeatDisabledDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = new List<string>() { LanguageResources.Resolution_CheckKeyLockOrPinLock }
            };

            // Applies to PLXE and storage heaters. Installers get three steps: ventilation,
            // covering and grille checks. Service users get four steps, ending with replacing the
            // user interface after clearing fluff.
            Fault_LcdOverheat = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_LCD_OVERHEAT,
                Title = LanguageResources.Error_DisplayOverheatTitle,
                Description = App.UserIsService ? LanguageResources.Error_DisplayOverheatServiceDescription : LanguageResources.Error_DisplayOverheatInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_EnsureSufficentVentilationAroundTheOutsideOfTheProduct, LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                LanguageResources.Resolution_EnsureThatTheOutletGrilleIsNotBlocked }
                                : new List<string>() { LanguageResources.ResolutionConfirmAppropriateVentilationAroundProduct, LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                LanguageResources.Resolution_DismantleTheProductAndCheckForAndClearAnyFluff, LanguageResources.Resolution_ReplaceTheUserInterface }
                            )
            };

            // Steps mirror the display overheat entry, but this entry covers storage heaters only.
            // The installer list adds a fourth step to call support. The service list ends with
            // opening the display and replacing the user interface.
            Fault_LcdThermistorFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_LCD_THERMISTOR_FAILURE,
                Title = LanguageResources.Error_LCDThermistorFaultTitle,
                Description = App.UserIsService ? LanguageResources.Error_LCDThermistorFaultServiceDescription : LanguageResources.Error_LCDThermistorFaultInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_EnsureSufficentVentilationAroundTheOutsideOfTheProduct, LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                LanguageResources.Resolution_EnsureThatTheOutletGrilleIsNotBlocked, LanguageResources.Resolution_IfFaultPersistsCallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.ResolutionConfirmAppropriateVentilationAroundProduct, LanguageResources.Resolution_EnsureThatTheProductIsNotCovered,
                                LanguageResources.Resolution_DismantleTheProductAndCheckForAndClearAnyFluff, LanguageResources.Resolution_OpenTheDisplayAndReplaceTheUserInterface }
                            )
            };

            // Installers get two steps, closing windows or doors and holding enter for three
            // seconds to reset. Service users get four steps, adding a draught check first and a
            // pointer to the service manual last.
            Fault_OpenWindowDetected = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_OPENWINDOWDETECTION_FAILURE,
                Title = LanguageResources.Error_OpenWindowTitle,
                Description = App.UserIsService ? LanguageResources.Error_OpenWindowServiceDescription : LanguageResources.Error_OpenWindowInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_CloseAnyOpenWindowsOrDoors, LanguageResources.Resolution_ToResetTheErrorPressEnterAndHoldFor3Seconds }
                                : new List<string>() { LanguageResources.Resolution_CheckTheRoomForAnyDraughtsOrColdBreezes, LanguageResources.Resolution_CloseAnyOpenWindowsOrDoors,
                                LanguageResources.Resolution_ToResetTheErrorPressEnterAndHoldFor3Seconds, LanguageResources.Resolution_IfOpenWindowDetectionContinuesConsultTheServiceManual }
                            )
            };

            // Keyed by FAULT_CODE_THERMISTOR_FAILURE. Installers check the heater's outside for
            // damage, then call support. Service users get four room sensor steps: connection,
            // diagnostics, open-circuit check and replacement.
            Fault_RoomSensorFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_THERMISTOR_FAILURE,
                Title = LanguageResources.Error_RoomSensorFaultTitle,
                Description = App.UserIsService ? LanguageResources.Error_RoomSensorFaultServiceDescription : LanguageResources.Error_RoomSensorFaultInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_CheckOutsideOfHeaterForDamage, LanguageResources.Resolution_CallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.Resolution_CheckTheRoomSensorConnectionToThePCB, LanguageResources.Resolution_RunDiagnosticsAndCheckIfSensorIsDamaged, LanguageResources.Resolution_ConfirmTheRoomSensorIsNotOpenCircuit,
                                LanguageResources.Resolution_DisconnectAndReplaceRoomSensor }
                            )
            };

            // Each user type gets one step. Installers call support, and service users check that
            // the communication module is inserted correctly.
            Fault_SerialCommsFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_SERIAL_COMM,
                Title = LanguageResources.Error_CommsFailureTitle,
                Description = App.UserIsService ? LanguageResources.Error_CommsFailureServiceDescription : LanguageResources.Error_CommsFailureInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_CallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.Resolution_CheckTheCommunicationModuleIsInsertedCorrectly }
                            )
            };

            // Installers get one step, calling support. Service users get three steps: checking
            // the backup battery, asking about power failures and replacing the battery.
            Fault_TimelossFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_TIMELOSS_FAILURE,
                Title = LanguageResources.Error_TimeFaultTitle,
                Description = App.UserIsService ? LanguageResources.Error_TimeFaultServiceDescription : LanguageResources.Error_TimeFaultInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_CallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.Resolution_CheckTheBackupBattery, LanguageResources.Resolution_AskTheHomeOwnerAboutPowerFailures, LanguageResources.Resolution_ReplaceTheBackupBattery }
                            )
            };

            // Catch-all entry with one fixed description for every user type and a single step
            // that still differs by user type.
            Fault_Unknown = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_UNKNOWN,
                Title = LanguageResources.Error_UnknownFaultTitle,
                Description = LanguageResources.Error_UnknownFaultDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_CallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.Resolution_CheckProductAndTechnicalSupport }
                            )
            };

            // Each user type gets one step. Installers call support, and service users reinsert
            // the communication module.
            Fault_WirelessCommsFailure = new ProductFault
            {
                Id = EFaultCodeIds.FAULT_CODE_WIRELESSCOMM_FAILURE,
                Title = LanguageResources.Error_IotCommsFaultTitle,
                Description = App.UserIsService ? LanguageResources.Error_IoTCommsFaultServiceDescription : LanguageResources.Error_IotCommsFaultInstallerDescription,
                FaultAppliances = new List<string>() { EApplianceTypes.PLXE, EApplianceTypes.StorageHeater },
                FaultSolutionDetail = (
                            !App.UserIsService
                                ? new List<string>() { LanguageResources.Resolution_CallTechnicalSupportForFurtherGuidance }
                                : new List<string>() { LanguageResources.Resolution_ReinsertTheCommunicationModule }
                            )
            };

            // Gathers every fault field into one list, in an order that differs from the
            // declaration order. Enumerating it yields the room sensor entry first and
            // Fault_Unknown last. Every entry's FaultAppliances names StorageHeater, some also
            // name PLXE, and none names WallController.
            AllProductFaults = new List<ProductFault>() {
                Fault_RoomSensorFailure,
                Fault_CoreThermistorFailure,
                Fault_LcdThermistorFailure,
                Fault_ExecessiveRoomTemp,
                Fault_LcdOverheat,
                Fault_FanFailure,
                Fault_SerialCommsFailure,
                Fault_OpenWindowDetected,
                Fault_HeatDisabled,
                Fault_TimelossFailure,
                Fault_WirelessCommsFailure,
                Fault_CCSignalFailure,
                Fault_ChargeTimeFailure,
                Fault_Unknown
            };
        }
    }
}
