/*
 * Runs the general settings page for one heater profile, which is either a stored profile or one
 * backed by a connected heater. Initialize reads the profile and its flags from the navigation
 * parameters. SetupDisplay then takes the first parameter of each type from the profile, seeds
 * each switch from it and hides any row whose parameter is absent. Each toggle handler receives
 * the new switch state and either changes the parameter object in place or writes it through the
 * BLE service; it copies the state back only after a clean write and resets the switch on any
 * error. A new setback temperature is picked on SetTemperaturePage and comes back through
 * OnNavigatedTo into WriteSetbackTemperatue. All actions share the CanNavigate busy flag.
 */
using Acr.UserDialogs;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Common;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// The settings page for one profile. Every switch either updates the stored profile in memory
    /// or writes a single parameter over Bluetooth and updates the local copy only after the write
    /// succeeds.
    /// </summary>
    public class GeneralSettingsPageViewModel : BaseViewModelWithBLE
    {
        /// <summary>
        /// The parameter fields hold the same objects found in the profile's ToolkitProfileParams
        /// list, because SetupDisplay assigns them straight from that list. The matching bool
        /// fields hold switch states, which can differ from a parameter's IsActive until a handler
        /// finishes.
        /// </summary>
        private PreEmptiveHeatingParameter _adaptiveStartParameter;
        private bool _adaptiveStartToggleValue;
        private bool _enableRFCommsToggle;
        private bool _isDefaultProfile;
        /// <summary>
        /// Decides between editing the profile in memory and writing to the heater, in the setback
        /// write and in every toggle handler. It is set only from the isServerProfile key and has
        /// no property, so no change notification is ever raised for it.
        /// </summary>
        private bool _isServerProfile;
        private OpenWindowDetectionParameter _openWindowDetectionParameter;
        private bool _openWindowToggleValue;
        private RfCommsParameter _rfCommsParameter;
        private bool _rfCommsToggleValue;
        /// <summary>
        /// The profile this page edits. Its parameter objects are changed in place by the handlers,
        /// so the profile carries those changes when it is handed back on close.
        /// </summary>
        private ToolkitProfile _selectedToolkitProfile;
        private SetbackParameter _setbackParameter;
        private bool _setbackToggleValue;
        private SetpointRangeParameter _setpointRangeParameter;
        private bool _showAdaptiveStart;
        private bool _showOpenWindow;
        private bool _showRFComms;
        private bool _showSetback;
        private bool _showSound;
        private SoundParameter _soundParameter;
        private bool _soundToggleValue;

        /// <summary>
        /// No command is given a can-execute delegate, so each always reports that it can run; the
        /// CanNavigate check inside each handler does the gating. The handlers are async void, so
        /// their exceptions are caught inside the handlers rather than by any caller.
        /// </summary>
        public GeneralSettingsPageViewModel(INavigationService navigationService, DialogMessages dialogMessages, Services.BLEService bleservice) : base(navigationService, dialogMessages, bleservice)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            OpenTooltipCommand = new Command(ExecuteOpenTooltipCommand);
            OpenSetbackTempCommand = new Command(ExecuteOpenSetbackTempCommand);
            ToggleSetbackCommand = new Command(ExecuteToggleSetbackCommand);
            ToggleOpenWindowCommand = new Command(ExecuteToggleOpenWindowCommand);
            ToggleAdaptiveStartCommand = new Command(ExecuteToggleAdaptiveStartCommand);
            ToggleRfCommsCommand = new Command(ExecuteToggleRfCommsCommand);
            ToggleSoundCommand = new Command(ExecuteToggleSoundCommand);
        }

        public ICommand CloseCommand { get; set; }

        /// <summary>
        /// The command parameter is turned into a string, and that string picks the help text shown
        /// by ExecuteOpenTooltipCommand.
        /// </summary>
        public ICommand OpenTooltipCommand { get; set; }

        public ICommand OpenSetbackTempCommand { get; set; }

        /// <summary>
        /// Like the other Toggle commands, this one must be given the switch's new state as a boxed
        /// bool.
        /// </summary>
        public ICommand ToggleSetbackCommand { get; set; }

        public ICommand ToggleOpenWindowCommand { get; set; }

        public ICommand ToggleAdaptiveStartCommand { get; set; }

        public ICommand ToggleRfCommsCommand { get; set; }

        public ICommand ToggleSoundCommand { get; set; }

        /// <summary>
        /// Parameter objects taken from this profile are edited in place, so every change made by a
        /// toggle is visible through this property.
        /// </summary>
        public ToolkitProfile SelectedToolkitProfile
        {
            get => _selectedToolkitProfile;
            set => SetProperty(ref _selectedToolkitProfile, value);
        }

        /// <summary>
        /// These visibility flags are set only in SetupDisplay. Each is true exactly when a
        /// parameter of the matching type was found, whatever that parameter's IsActive value.
        /// </summary>
        public bool ShowSetback
        {
            get => _showSetback;
            set => SetProperty(ref _showSetback, value);
        }

        public bool ShowOpenWindow
        {
            get => _showOpenWindow;
            set => SetProperty(ref _showOpenWindow, value);
        }

        public bool ShowAdaptiveStart
        {
            get => _showAdaptiveStart;
            set => SetProperty(ref _showAdaptiveStart, value);
        }

        public bool ShowRFComms
        {
            get => _showRFComms;
            set => SetProperty(ref _showRFComms, value);
        }

        public bool ShowSound
        {
            get => _showSound;
            set => SetProperty(ref _showSound, value);
        }

        /// <summary>
        /// Null when the profile has no SetbackParameter. The picker command, the temperature write
        /// and the setback toggle each check for null before using it.
        /// </summary>
        public SetbackParameter SetbackParameter
        {
            get => _setbackParameter;
            set => SetProperty(ref _setbackParameter, value);
        }

        public OpenWindowDetectionParameter OpenWindowDetectionParameter
        {
            get => _openWindowDetectionParameter;
            set => SetProperty(ref _openWindowDetectionParameter, value);
        }

        /// <summary>
        /// Serves the adaptive start row but is typed as PreEmptiveHeatingParameter, and
        /// SetupDisplay finds it by that type.
        /// </summary>
        public PreEmptiveHeatingParameter AdaptiveStartParameter
        {
            get => _adaptiveStartParameter;
            set => SetProperty(ref _adaptiveStartParameter, value);
        }

        /// <summary>
        /// After setup, only ExecuteToggleRfCommsCommand changes its IsActive, and only after a
        /// clean write or on a stored profile.
        /// </summary>
        public RfCommsParameter RfCommsParameter
        {
            get => _rfCommsParameter;
            set => SetProperty(ref _rfCommsParameter, value);
        }

        /// <summary>
        /// Has no row or switch of its own. It is only passed to SetTemperaturePage along with the
        /// setback limits.
        /// </summary>
        public SetpointRangeParameter SetpointRangeParameter
        {
            get => _setpointRangeParameter;
            set => SetProperty(ref _setpointRangeParameter, value);
        }

        public SoundParameter SoundParameter
        {
            get => _soundParameter;
            set => SetProperty(ref _soundParameter, value);
        }

        /// <summary>
        /// Holds the setback switch state. SetupDisplay seeds it from the parameter, and the toggle
        /// handler's catch block resets it to the state from before the tap.
        /// </summary>
        public bool SetbackToggleValue
        {
            get => _setbackToggleValue;
            set => SetProperty(ref _setbackToggleValue, value);
        }

        /// <summary>
        /// Holds the open window switch state. It is seeded the same way and reset by
        /// ExecuteToggleOpenWindowCommand when a write fails.
        /// </summary>
        public bool OpenWindowToggleValue
        {
            get => _openWindowToggleValue;
            set => SetProperty(ref _openWindowToggleValue, value);
        }

        public bool AdaptiveStartToggleValue
        {
            get => _adaptiveStartToggleValue;
            set => SetProperty(ref _adaptiveStartToggleValue, value);
        }

        public bool RfCommsToggleValue
        {
            get => _rfCommsToggleValue;
            set => SetProperty(ref _rfCommsToggleValue, value);
        }

        public bool SoundToggleValue
        {
            get => _soundToggleValue;
            set => SetProperty(ref _soundToggleValue, value);
        }

        /// <summary>
        /// SetupDisplay reads this only to decide whether the RF switch is enabled; it has no
        /// effect on any other switch.
        /// </summary>
        public bool IsDefaultProfile
        {
            get => _isDefaultProfile;
            set => SetProperty(ref _isDefaultProfile, value);
        }

        /// <summary>
        /// False locks the RF switch. It is computed once in SetupDisplay, so a later change to
        /// IsDefaultProfile or to the appliance firmware does not update it.
        /// </summary>
        public bool EnableRFCommsToggle
        {
            get => _enableRFCommsToggle;
            set => SetProperty(ref _enableRFCommsToggle, value);
        }

        /// <summary>
        /// Reads the profile and its flags from the navigation parameters, then builds the display.
        /// Missing keys keep the defaults, so a page without "isServerProfile" is treated as a
        /// device profile.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Each key is optional and read on its own. GetValue is only called after
                // ContainsKey succeeds, so a missing key is never read.
                if (parameters.ContainsKey("selectedProfile"))
                {
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("selectedProfile");
                }

                if (parameters.ContainsKey("isServerProfile"))
                {
                    // Written straight to the field. It must be set before any toggle runs,
                    // because each handler branches on it.
                    _isServerProfile = parameters.GetValue<bool>("isServerProfile");
                }

                if (parameters.ContainsKey("isDefaultProfile"))
                {
                    // Must be read before SetupDisplay is called, since that method uses it to
                    // lock the RF switch.
                    IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");
                }

                // Called last, so the profile and both flags are already in place when the rows
                // and switches are built.
                SetupDisplay();
            }
            catch (Exception ex)
            {
                // Any exception, including one from SetupDisplay, is logged and not rethrown.
                // Properties set before the failure keep their values.
                Logger.LogException(ex, "Initialize", typeof(GeneralSettingsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Handles the return from the temperature picker as well as the first arrival on the page.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                // When either key is missing, no temperature is written and only the connection
                // check below can run.
                if (parameters.ContainsKey("setTemperatureMode")
                    && parameters.ContainsKey("Value"))
                {
                    // Only Setback mode is acted on. A value returned with any other mode is
                    // ignored.
                    var temppageMode = parameters.GetValue<eSetTemperatureModes>("setTemperatureMode");
                    if (temppageMode == eSetTemperatureModes.Setback)
                    {
                        // The page returns a double, but the parameter holds a short, so it is
                        // rounded to the nearest whole degree: 18.9 becomes 19. It is written only
                        // when the returning page reports Setback mode and both keys are present.
                        var valueShort = (short)Math.Round(parameters.GetValue<double>("Value"), MidpointRounding.AwayFromZero);
                        // Awaited here, so the connection check below starts only after the write
                        // has finished or failed. The write passes through the CanNavigate guard
                        // and is skipped if another action holds it.
                        await WriteSetbackTemperatue(valueShort);
                    }
                }

                // A stored profile has no device behind it, so the connection check runs only for
                // a device profile, and only when the base class asks for it.
                if (!_isServerProfile && _checkIfDeviceIsConnected)
                {
                    await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(GeneralSettingsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// There is nothing to reload after a connection here, so this returns a completed task.
        /// </summary>
        public override Task DeviceConnected()
        {
            // Task.FromResult(true) gives an already finished task, so a caller awaiting it
            // continues at once.
            return Task.FromResult(true);
        }

        /// <summary>
        /// A lost link to a device profile triggers a reconnect attempt; a stored profile has no
        /// link to restore.
        /// </summary>
        public override async Task DeviceConnectionLost()
        {
            if (!_isServerProfile)
            {
                // Only reconnects. No data is reloaded afterwards, because DeviceConnected does
                // nothing.
                await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect, false);
            }
        }

        /// <summary>
        /// When the link cannot be restored, the page leaves by going up two levels; for a stored
        /// profile it stays.
        /// </summary>
        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            if (!_isServerProfile)
            {
                await NavigationService.NavigateAsync("../../");
            }
        }

        /// <summary>
        /// Builds the page from the profile. Each parameter is the first of its type in the
        /// profile, or null; a missing parameter hides its row and reads as switched off.
        /// SelectedToolkitProfile must be set first, or this throws and Initialize only logs it.
        /// </summary>
        private void SetupDisplay()
        {
            // Each OfType call scans the whole parameter list, and FirstOrDefault keeps the first
            // match. If the list holds two SetbackParameter objects, only the earlier one is shown
            // and edited.
            SetbackParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SetbackParameter>().FirstOrDefault();
            OpenWindowDetectionParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<OpenWindowDetectionParameter>().FirstOrDefault();
            AdaptiveStartParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<PreEmptiveHeatingParameter>().FirstOrDefault();
            RfCommsParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RfCommsParameter>().FirstOrDefault();
            SetpointRangeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SetpointRangeParameter>().FirstOrDefault();
            // The order of these lookups has no effect, since each scans the list on its own.
            SoundParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SoundParameter>().FirstOrDefault();

            // Switch values are set before the rows are shown; the handlers do not write when the
            // value already equals the parameter.
            SetbackToggleValue = SetbackParameter?.IsActive ?? false;
            // For example, a profile without an OpenWindowDetectionParameter gives null from the
            // ?. chain, and ?? turns that into false.
            OpenWindowToggleValue = OpenWindowDetectionParameter?.IsActive ?? false;
            AdaptiveStartToggleValue = AdaptiveStartParameter?.IsActive ?? false;
            RfCommsToggleValue = RfCommsParameter?.IsActive ?? false;
            SoundToggleValue = SoundParameter?.IsActive ?? false;

            // A row is shown exactly when its parameter exists, whether that parameter is active
            // or not.
            ShowSetback = SetbackParameter != null;
            ShowOpenWindow = OpenWindowDetectionParameter != null;
            ShowAdaptiveStart = AdaptiveStartParameter != null;
            // ShowRFComms only controls whether the RF row exists. Whether its switch can be used
            // is decided by EnableRFCommsToggle, which is set next.
            ShowRFComms = RfCommsParameter != null;
            ShowSound = SoundParameter != null;
            // Default profiles cannot change RF communication.
            EnableRFCommsToggle = !IsDefaultProfile;

            // Firmware major version 8 on a storage heater locks the RF switch even on a
            // non-default profile; this check runs only when the switch would otherwise be
            // enabled, so a default profile stays locked without the firmware check.
            if (EnableRFCommsToggle && IsFirmwareVersion8())
            {
                EnableRFCommsToggle = false;
            }
        }

        /// <summary>
        /// Returns true only for a storage heater whose firmware string parses with major number 8.
        /// The result both locks the RF switch and extends the RF tooltip. A bare "8" fails
        /// TryParse, which needs at least a major and a minor part, so it does not match.
        /// </summary>
        private bool IsFirmwareVersion8()
        {
            // A null Appliance, or any appliance that is not a storage heater, returns false
            // without its firmware string being read.
            if (Appliance == null || !Appliance.IsStorageHeater)
            {
                return false;
            }

            // TryParse keeps an unparseable or missing firmware string from throwing; such an
            // appliance is treated as not version 8. For example, "8.2.1" gives Major 8 and
            // matches, while "10.0" or "abc" does not.
            return Version.TryParse(Appliance.FirmwareVersion, out var applianceVersion) && applianceVersion.Major == 8;
        }

        /// <summary>
        /// Only opens the temperature picker. The chosen value comes back through OnNavigatedTo, so
        /// nothing is written by this method.
        /// </summary>
        private async void ExecuteOpenSetbackTempCommand(object obj)
        {
            // CanNavigate acts as a single busy flag for this page: taps made while another action
            // runs are ignored. Each handler resets it in finally.
            if (CanNavigate)
            {
                // Cleared before any await, so a second tap during the navigation sees false and
                // is ignored.
                CanNavigate = false;
                try
                {
                    // Read once into a local, so the null check, the IsActive check and the
                    // temperature read all use the same object.
                    var setbackParam = SetbackParameter;
                    // The picker opens only while setback is on; with setback off or missing, the
                    // command does nothing apart from resetting CanNavigate.
                    if (setbackParam != null && setbackParam.IsActive)
                    {
                        // The displayed value is held within 7 to 30, for example 5 becomes 7 and
                        // 35 becomes 30. The picker itself is given its own limits of 8 to 19 and
                        // is asked to check them.
                        var tempToDisplay = setbackParam.Temperature < 7 ? (short)7 : setbackParam.Temperature;
                        tempToDisplay = tempToDisplay > 30 ? (short)30 : tempToDisplay;
                        // These are the keys the picker is given. The mode is the one
                        // OnNavigatedTo checks beside the returned value; the rest are the limits,
                        // the start value and the setpoint range.
                        NavigationParameters param = new NavigationParameters
                        {
                            { "setTemperatureMode", eSetTemperatureModes.Setback },
                            { "min", (short)8 },
                            { "max", (short)19 },
                            { "value", tempToDisplay },
                            { "checkForMinMax", true },
                            { "setpointRangeParameter", SetpointRangeParameter }
                        };
                        // The finally block restores CanNavigate as soon as the task from
                        // NavigateAsync completes.
                        await NavigationService.NavigateAsync("SetTemperaturePage", param);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOpenSetbackTempCommand", typeof(GeneralSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Shows a help dialog chosen by the command parameter. Most cases build a CommonDialog
        /// config, but case "1" uses ShowSimpleDialogMessage instead.
        /// </summary>
        private async void ExecuteOpenTooltipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The command parameter selects the help text: "0" setback, "1" PIN lock, "2"
                    // lock boost temperature, "3" lock boost duration, "4" advance rule, "5" open
                    // window, "6" adaptive start, "7" RF mode, "8" Wi-Fi. Any other value shows
                    // nothing; a null parameter throws and is only logged.
                    switch (obj.ToString())
                    {
                        // Each CommonDialog case follows the same steps. It builds a
                        // multi-paragraph content holding the description and a config titled with
                        // the feature name, adds one bold OK button, and navigates to CommonDialog
                        // with the config under commonDialogConfig.
                        case "0":
                            MultiParagraphContent setBackContent = CommonDialogContentTypes.GetMultiParagrah();
                            setBackContent.TextCollection.Add(new Paragraph { Text = Resx.LanguageResources.SetbackDesc, TextAlignment = TextAlignment.Start });

                            CommonDialogConfig setbackConfig = new CommonDialogConfig(setBackContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.Setback
                            };
                            List<DialogButton> setBackButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            setbackConfig.Buttons = setBackButtons;

                            // The dialog gets its whole setup from the commonDialogConfig key. The
                            // numbers in the variable names differ between cases but change
                            // nothing.
                            var commonDialogParam7 = new NavigationParameters
                            {
                                { "commonDialogConfig", setbackConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam7);
                            break;
                        case "1":
                            // Unlike the other cases, the PIN lock text comes from the injected
                            // DialogMessages and is shown through ShowSimpleDialogMessage instead
                            // of CommonDialog.
                            await ShowSimpleDialogMessage(_dialogMessages.PINLockTooltip, true);
                            break;
                        case "2":
                            MultiParagraphContent lockBoostTempTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            lockBoostTempTooltipContent.TextCollection.Add(new Paragraph { Text = Resx.LanguageResources.LockBoostTemperatureDesc, TextAlignment = TextAlignment.Start });

                            CommonDialogConfig lockboostTemptooltipConfig = new CommonDialogConfig(lockBoostTempTooltipContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.LockBoostTemperature
                            };
                            List<DialogButton> lockboostTempButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            lockboostTemptooltipConfig.Buttons = lockboostTempButtons;

                            var commonDialogParam3 = new NavigationParameters
                            {
                                { "commonDialogConfig", lockboostTemptooltipConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam3);
                            break;
                        case "3":
                            // Differs from the lock boost temperature case only in its description
                            // and title resources.
                            MultiParagraphContent lockBoostTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            lockBoostTooltipContent.TextCollection.Add(new Paragraph { Text = Resx.LanguageResources.LockBoostDurationDesc, TextAlignment = TextAlignment.Start });

                            CommonDialogConfig lockboosttooltipConfig = new CommonDialogConfig(lockBoostTooltipContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.LockBoostDuration
                            };
                            List<DialogButton> lockboostButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            lockboosttooltipConfig.Buttons = lockboostButtons;

                            var commonDialogParam2 = new NavigationParameters
                            {
                                { "commonDialogConfig", lockboosttooltipConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam2);
                            break;
                        case "4":
                            MultiParagraphContent lockTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            lockTooltipContent.TextCollection.Add(new Paragraph { Text = Resx.LanguageResources.LockAdvanceButtonDesc, TextAlignment = TextAlignment.Start });

                            // A second paragraph adds a learn-more link. Its command is not
                            // wrapped in the CanNavigate check, so it navigates to AdvanceInfoPage
                            // whenever it is invoked.
                            lockTooltipContent.TextCollection.Add(new Paragraph
                            {
                                Text = Resx.LanguageResources.LearnMore,
                                TextAlignment = TextAlignment.Start,
                                Link = "AdvanceInfoPage",
                                OpenLinkCommand = new Command(async () =>
                                {
                                    await NavigationService.NavigateAsync("AdvanceInfoPage");
                                })
                            });

                            CommonDialogConfig locktooltipConfig = new CommonDialogConfig(lockTooltipContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.AdvanceRule
                            };
                            List<DialogButton> lockButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            locktooltipConfig.Buttons = lockButtons;

                            var commonDialogParam1 = new NavigationParameters
                            {
                                { "commonDialogConfig", locktooltipConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam1);
                            break;
                        case "5":
                            MultiParagraphContent windowOpenTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            windowOpenTooltipContent.TextCollection.Add(new Paragraph { Text = Resx.LanguageResources.OpenWindowDetectionDesc, TextAlignment = TextAlignment.Start });

                            CommonDialogConfig windowOpentooltipConfig = new CommonDialogConfig(windowOpenTooltipContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.OpenWindowDetection
                            };
                            List<DialogButton> windowOpenButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            windowOpentooltipConfig.Buttons = windowOpenButtons;

                            var commonDialogParam4 = new NavigationParameters
                            {
                                { "commonDialogConfig", windowOpentooltipConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam4);
                            break;
                        case "6":
                            MultiParagraphContent adaptiveStartTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            adaptiveStartTooltipContent.TextCollection.Add(new Paragraph { Text = Resx.LanguageResources.AdaptiveStartDesc, TextAlignment = TextAlignment.Start });

                            // Uses the same learn-more pattern as case "4", but leads to
                            // AdaptiveStartInfoPage.
                            adaptiveStartTooltipContent.TextCollection.Add(new Paragraph
                            {
                                Text = Resx.LanguageResources.LearnMore,
                                TextAlignment = TextAlignment.Start,
                                Link = "AdaptiveStartInfoPage",
                                OpenLinkCommand = new Command(async () =>
                                {
                                    await NavigationService.NavigateAsync("AdaptiveStartInfoPage");
                                })
                            });

                            CommonDialogConfig adaptiveStartConfig = new CommonDialogConfig(adaptiveStartTooltipContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.AdaptiveStart
                            };
                            List<DialogButton> adaptiveStartButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            adaptiveStartConfig.Buttons = adaptiveStartButtons;

                            var commonDialogParam = new NavigationParameters
                            {
                                { "commonDialogConfig", adaptiveStartConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                            break;
                        case "7":
                            // Firmware version 8 appends an extra sentence to the RF tooltip text
                            // before it is shown.
                            DialogMessage message = _dialogMessages.RFModuleTooltip;
                            if (IsFirmwareVersion8())
                            {
                                message.Detail += " " + Resx.LanguageResources.RFModeDescVFE8;
                            }

                            // The body is built from message.Detail, so it includes the firmware
                            // sentence added above whenever that applies.
                            MultiParagraphContent rfTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            rfTooltipContent.TextCollection.Add(new Paragraph { Text = message.Detail, TextAlignment = TextAlignment.Start });

                            CommonDialogConfig rftooltipConfig = new CommonDialogConfig(rfTooltipContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.RFMode
                            };
                            List<DialogButton> rfButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            rftooltipConfig.Buttons = rfButtons;

                            var commonDialogParam6 = new NavigationParameters
                            {
                                { "commonDialogConfig", rftooltipConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam6);
                            break;
                        case "8":
                            // No setting on this page is linked to this text; it is shown only as
                            // help.
                            MultiParagraphContent wifiContent = CommonDialogContentTypes.GetMultiParagrah();
                            wifiContent.TextCollection.Add(new Paragraph { Text = Resx.LanguageResources.WifiDesc, TextAlignment = TextAlignment.Start });

                            CommonDialogConfig wifiConfig = new CommonDialogConfig(wifiContent, "ExecuteOpenTooltipCommand")
                            {
                                TitleText = Resx.LanguageResources.WiFi
                            };
                            List<DialogButton> wifiButtons = new List<DialogButton>
                            {
                                new DialogButton() { ButtonText = Resx.LanguageResources.OKUppercase, IsBold = true, TextColor = Color.FromHex("#0098D6") }
                            };
                            wifiConfig.Buttons = wifiButtons;

                            var commonDialogParam9 = new NavigationParameters
                            {
                                { "commonDialogConfig", wifiConfig }
                            };
                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam9);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOpenTooltipCommand", typeof(GeneralSettingsPageViewModel).ToString());
                }
                finally
                {
                    // Runs after every case, including unknown keys and a thrown error, so a
                    // tooltip tap always ends with CanNavigate restored.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns the profile, with any changes made on this page, to the previous page under
        /// "editedProfile".
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // This is the profile whose parameters the page edited in place. For a device
                    // profile it holds only the values the heater accepted.
                    NavigationParameters param = new NavigationParameters
                    {
                        { "editedProfile", SelectedToolkitProfile }
                    };

                    // Prism passes these parameters to the page being returned to.
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteCloseCommand", typeof(GeneralSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Writes a new setback temperature either to the stored profile or to the connected
        /// heater. It shares the CanNavigate guard, so a call made while another action is running
        /// is dropped without writing.
        /// </summary>
        private async Task WriteSetbackTemperatue(short temperature)
        {
            // When CanNavigate is already false, this returns without any log or message.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The write is skipped when the value did not change or when there is no
                    // setback parameter in the profile.
                    if (SetbackParameter != null && SetbackParameter?.Temperature != temperature)
                    {
                        if (_isServerProfile)
                        {
                            // For a stored profile, the new temperature is kept on the profile
                            // object and nothing goes over Bluetooth.
                            SetbackParameter.Temperature = temperature;
                            return;
                        }

                        // The loading mask blocks the page while the write runs and is disposed
                        // even when the write throws.
                        using (_dialogs.Loading(Resx.LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            // Fetched on each write rather than cached, so a device that dropped
                            // since the page opened is caught here.
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                // With no connected device this throws, and HandleError reports it
                                // instead of writing.
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            // Logs the old and new values before the write, so a failed attempt
                            // still leaves a record of what was requested.
                            Logger.LogEvent($"Calling appliance to write setback temperature. " +
                                $"Old Value: {SetbackParameter.Temperature}. " +
                                $"New Value: {temperature}. " +
                                $"Appliance Id: {connectedDevice?.ApplianceId}", "WriteSetbackTemperatue", "GeneralSettingsPageViewModel");

                            // A fresh SetbackParameter is sent as the only item in the list. The
                            // profile's own object is not passed, so it changes only after the
                            // result has been checked.
                            ReadWriteBluetoothParamsResult writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new SetbackParameter
                            {
                                // The current IsActive is sent alongside the new temperature, so
                                // the write does not change the setback state.
                                IsActive = SetbackParameter.IsActive,
                                Temperature = temperature
                            } });

                            // Any failed parameter is turned into an exception, so the catch
                            // reports it and the local value keeps its old temperature.
                            if (writeresult.FailedParams.Count > 0)
                            {
                                // Joins the failed keys into the error text. For example, keys 3
                                // and 5 give "ParamId:3,ParamId:5", and the exception then reads
                                // "2 parameters failed to write.  ParamId:3,ParamId:5".
                                var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            // Logged only after the failure check, so it marks only writes the
                            // heater reported with no failed parameters.
                            Logger.LogEvent($"Write result returned ok - assume appliance updated. " +
                                $"Setback temperature: {temperature}. " +
                                $"Appliance Id: {connectedDevice?.ApplianceId}", "WriteSetbackTemperatue", "GeneralSettingsPageViewModel");
                        }

                        // Reached only after a successful write; a thrown error skips this, and
                        // the stored profile was already updated before the return.
                        SetbackParameter.Temperature = temperature;
                    }
                }
                catch (Exception ex)
                {
                    // Unlike the toggles, there is no switch to roll back here; the parameter
                    // keeps its old temperature.
                    HandleError(ex, "WriteSetbackTemperatue", "GeneralSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Every tap is logged first, before the busy check, so taps that get dropped are still
        /// recorded.
        /// </summary>
        private async void ExecuteToggleSetbackCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the setback toggle. " +
                $"Appliance ID (if applicable) {Appliance?.ApplianceId}. " +
                $" Is Server profile: {_isServerProfile}", "ExecuteToggleSetbackCommand", "GeneralSettingsPageViewModel");

            if (CanNavigate)
            {
                CanNavigate = false;
                // The command parameter must be a bool holding the new switch state; any other
                // value throws here, before the try, and outside the rollback.
                var isActive = (bool)obj;
                try
                {
                    // Nothing is written when the new state equals the stored one; this stops the
                    // change event raised by the rollback or by SetupDisplay from causing a second
                    // write.
                    if (SetbackParameter != null && SetbackParameter.IsActive != isActive)
                    {
                        if (_isServerProfile)
                        {
                            SetbackParameter.IsActive = isActive;
                            // In a stored profile the change stays in the profile object and
                            // nothing is sent; the early return still runs the finally block, so
                            // CanNavigate is restored.
                            return;
                        }

                        // The loading dialog is disposed when the block exits, by success or by
                        // exception, and before the catch flips the switch back.
                        using (var progresDialog = _dialogs.Loading(Resx.LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            // Looked up after the loading dialog appears. A missing device
                            // therefore throws inside the using block, and the dialog is closed
                            // before the catch runs.
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            // Old Value is logged as the opposite of the new state rather than
                            // read from the parameter. That matches, because the check above
                            // ensures the two differ.
                            Logger.LogEvent($"Calling appliance to write setback. " +
                                $"Old Value: {!isActive}. " +
                                $"New Value: {isActive}. " +
                                $"Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleSetbackCommand", "GeneralSettingsPageViewModel");

                            // The temperature sent is at least 8: a stored 5 is sent as 8, and 12
                            // is sent as 12. Only IsActive is copied back afterwards, so the
                            // stored temperature keeps its old value.
                            ReadWriteBluetoothParamsResult writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new SetbackParameter
                            {
                                IsActive = isActive,
                                Temperature = (SetbackParameter.Temperature < 8) ? (short)8 : SetbackParameter.Temperature
                            } });

                            // Any non-empty FailedParams counts as failure, even though only one
                            // parameter was sent.
                            if (writeresult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            Logger.LogEvent($"Write result returned ok - assume appliance updated. " +
                                $"Setback: {isActive}. " +
                                $"Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleSetbackCommand", "GeneralSettingsPageViewModel");
                        }

                        // The local parameter is updated only after the write returned no failed
                        // parameters, so a thrown error leaves it at its old value.
                        SetbackParameter.IsActive = isActive;
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the switch is flipped back to the value before the tap, so
                    // the screen matches the parameter, which is left unchanged. The same rollback
                    // appears in every toggle handler.
                    SetbackToggleValue = !isActive;
                    // The switch is reset before HandleError runs, so the view is already
                    // corrected when the error is handled.
                    HandleError(ex, "ExecuteToggleSetbackCommand", "GeneralSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Follows the same steps as the setback toggle, but uses OpenWindowDetectionParameter and
        /// OpenWindowToggleValue.
        /// </summary>
        private async void ExecuteToggleOpenWindowCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the open window toggle. " +
                $"Appliance ID (if applicable) {Appliance?.ApplianceId}. " +
                $" Is Server profile: {_isServerProfile}", "ExecuteToggleOpenWindowCommand", "GeneralSettingsPageViewModel");

            if (CanNavigate)
            {
                CanNavigate = false;
                var isActive = (bool)obj;
                try
                {
                    // With no parameter, or with the state unchanged, nothing is written and the
                    // switch keeps the tapped value.
                    if (OpenWindowDetectionParameter != null && OpenWindowDetectionParameter.IsActive != isActive)
                    {
                        if (_isServerProfile)
                        {
                            // A stored profile changes the parameter object at once. No call here
                            // can fail, so no rollback happens.
                            OpenWindowDetectionParameter.IsActive = isActive;
                            return;
                        }

                        using (var progresDialog = _dialogs.Loading(Resx.LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            Logger.LogEvent($"Calling appliance to write open window detection. " +
                                $"Old Value: {!isActive}. New Value: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleOpenWindowCommand", "GeneralSettingsPageViewModel");

                            // Only IsActive is set on the new parameter sent to the heater; no
                            // other fields are copied from the stored one.
                            ReadWriteBluetoothParamsResult writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new OpenWindowDetectionParameter
                            {
                                IsActive = isActive
                            } });

                            if (writeresult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            Logger.LogEvent($"Write result returned ok - assume appliance updated. " +
                                $"OpenWindowDetection: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleOpenWindowCommand", "GeneralSettingsPageViewModel");
                        }

                        // Reached only when the write reported no failed parameters. Nothing is
                        // read back from the heater to confirm the change.
                        OpenWindowDetectionParameter.IsActive = isActive;
                    }
                }
                catch (Exception ex)
                {
                    // Resets the switch for every error raised inside the try, including a missing
                    // device, so a failed write never leaves the tapped state showing.
                    OpenWindowToggleValue = !isActive;
                    HandleError(ex, "ExecuteToggleOpenWindowCommand", "GeneralSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Adaptive start is written as a PreEmptiveHeatingParameter; otherwise this handler
        /// mirrors the open window toggle.
        /// </summary>
        private async void ExecuteToggleAdaptiveStartCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the adaptive start toggle. " +
                $"Appliance ID (if applicable) {Appliance?.ApplianceId}. " +
                $" Is Server profile: {_isServerProfile}", "ExecuteToggleAdaptiveStartCommand", "GeneralSettingsPageViewModel");

            if (CanNavigate)
            {
                CanNavigate = false;
                var isActive = (bool)obj;
                try
                {
                    // After the null check, the ?. always yields a value, so this compares as a
                    // plain bool.
                    if (AdaptiveStartParameter != null && AdaptiveStartParameter?.IsActive != isActive)
                    {
                        if (_isServerProfile)
                        {
                            AdaptiveStartParameter.IsActive = isActive;
                            return;
                        }

                        using (var progresDialog = _dialogs.Loading(Resx.LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            Logger.LogEvent($"Calling appliance to write adaptive start. " +
                                $"Old Value: {!isActive}. New Value: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleAdaptiveStartCommand", "GeneralSettingsPageViewModel");

                            // Adaptive start is sent as a PreEmptiveHeatingParameter that carries
                            // only IsActive.
                            ReadWriteBluetoothParamsResult writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new PreEmptiveHeatingParameter
                            {
                                IsActive = isActive
                            } });

                            // FailedParams is checked by count only. Its keys are used just to
                            // build the error text.
                            if (writeresult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            Logger.LogEvent($"Write result returned ok - assume appliance updated. " +
                                $"AdaptiveStart: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleAdaptiveStartCommand", "GeneralSettingsPageViewModel");
                        }

                        // Same rule as the other toggles: the parameter changes only after a write
                        // with no failed parameters.
                        AdaptiveStartParameter.IsActive = isActive;
                    }
                }
                catch (Exception ex)
                {
                    AdaptiveStartToggleValue = !isActive;
                    HandleError(ex, "ExecuteToggleAdaptiveStartCommand", "GeneralSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The RF toggle uses the same write-then-update order. Whether the switch can be used at
        /// all is set by EnableRFCommsToggle in SetupDisplay.
        /// </summary>
        private async void ExecuteToggleRfCommsCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the rf comms toggle. " +
                $"Appliance ID (if applicable) {Appliance?.ApplianceId}. " +
                $" Is Server profile: {_isServerProfile}", "ExecuteToggleRfCommsCommand", "GeneralSettingsPageViewModel");

            if (CanNavigate)
            {
                CanNavigate = false;
                var isActive = (bool)obj;
                try
                {
                    if (RfCommsParameter != null && RfCommsParameter?.IsActive != isActive)
                    {
                        if (_isServerProfile)
                        {
                            RfCommsParameter.IsActive = isActive;
                            return;
                        }

                        using (var progresDialog = _dialogs.Loading(Resx.LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            // If the link dropped after the page opened, this is null and the
                            // write is refused before any message is built.
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            Logger.LogEvent($"Calling appliance to write RF comms. " +
                                $"Old Value: {!isActive}." +
                                $" New Value: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleRfCommsCommand", "GeneralSettingsPageViewModel");

                            // The RF switch can be disabled in the view for default profiles and
                            // firmware version 8, but this handler does not check that itself.
                            ReadWriteBluetoothParamsResult writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new RfCommsParameter
                            {
                                IsActive = isActive
                            } });

                            if (writeresult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            Logger.LogEvent($"Write result returned ok - assume appliance updated. " +
                                $"RF Comms: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleRfCommsCommand", "GeneralSettingsPageViewModel");
                        }

                        // Updating the local state keeps the next tap's equality check accurate: a
                        // later tap to the same state writes nothing.
                        RfCommsParameter.IsActive = isActive;
                    }
                }
                catch (Exception ex)
                {
                    RfCommsToggleValue = !isActive;
                    HandleError(ex, "ExecuteToggleRfCommsCommand", "GeneralSettingsPageViewModel");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Handles the sound switch with the same pattern as the others, using SoundParameter and
        /// SoundToggleValue.
        /// </summary>
        private async void ExecuteToggleSoundCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the sound toggle. " +
                $"Appliance ID (if applicable) {Appliance?.ApplianceId}. " +
                $" Is Server profile: {_isServerProfile}", "ExecuteToggleSoundCommand", "GeneralSettingsPageViewModel");

            if (CanNavigate)
            {
                CanNavigate = false;
                var isActive = (bool)obj;
                try
                {
                    // For example, with IsActive false, a tap passing true differs from it and
                    // leads to a write, while a tap passing false writes nothing.
                    if (SoundParameter != null && SoundParameter?.IsActive != isActive)
                    {
                        if (_isServerProfile)
                        {
                            SoundParameter.IsActive = isActive;
                            return;
                        }

                        // Shown while the write is awaited. Every write on this page uses the same
                        // Saving text.
                        using (var progresDialog = _dialogs.Loading(Resx.LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            Logger.LogEvent($"Calling appliance to write Sound. " +
                                $"Old Value: {!isActive}. New Value: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleSoundCommand", "GeneralSettingsPageViewModel");

                            // Sound is sent with only IsActive set, like the other simple
                            // switches.
                            ReadWriteBluetoothParamsResult writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>() { new SoundParameter
                            {
                                IsActive = isActive
                            } });

                            // A failure here throws before the local update below, so
                            // SoundParameter.IsActive keeps its old value.
                            if (writeresult.FailedParams.Count > 0)
                            {
                                var details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            Logger.LogEvent($"Write result returned ok - assume appliance updated. " +
                                $"Sound: {isActive}. Appliance Id: {connectedDevice?.ApplianceId}", "ExecuteToggleSoundCommand", "GeneralSettingsPageViewModel");
                        }

                        SoundParameter.IsActive = isActive;
                    }
                }
                catch (Exception ex)
                {
                    // SetProperty raises a property change when the value differs, and that change
                    // is what moves the switch back.
                    SoundToggleValue = !isActive;
                    HandleError(ex, "ExecuteToggleSoundCommand", "GeneralSettingsPageViewModel");
                }
                finally
                {
                    // Runs on every path through the try, including the early return for stored
                    // profiles.
                    CanNavigate = true;
                }
            }
        }
    }
}
