/*
 * Shows which heating mode a product profile is in and lets the user change it, either on a
 * connected appliance over Bluetooth or, for a server profile, in the parameter objects held here
 * without any Bluetooth write. Initialize pulls the relevant parameters out of the selected
 * ToolkitProfile. UpdateDisplay then turns them into the mode, temperature, period and boost texts
 * and the visibility flags the page binds to. Commands open other pages or a context menu, and
 * values chosen on SetTemperaturePage come back through OnNavigatedTo to be sent by the Write
 * methods, most of which share the CanNavigate flag as a busy guard. After a device write the
 * local parameters are updated to match, or they are re-read through RefreshParams, which also
 * redraws the display.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using MobileControls.Model.ControlModels;
using Prism.Navigation;
using MobileControls.Common.Utils;
using ConfigR.Services;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class ProductModePageViewModel : BaseViewModelWithBLE
    {
        readonly ContextMessages _dialogContext;

        private string _currentMode;
        private string _activeTimerMode;
        private string _modeSummary;
        private bool _showTimerModeView = false;
        private string _temperature;
        private string _periodStartEndDetail;
        private string _advanceButtonText;
        private bool _showHeatingMode;
        private bool _showModeSummary;
        private bool _showSchedules;
        private bool _showBoostInfo;
        private string _boostDetail;
        /// <summary>
        /// Profile whose parameter list supplies the parameter objects below; set from navigation
        /// in Initialize or OnNavigatedTo, and handed back to the previous page on close.
        /// </summary>
        ToolkitProfile _selectedToolkitProfile;
        /// <summary>
        /// When true, OnNavigatedTo redraws the display on return to this page.
        /// ExecuteOpenChangeModeCommand clears it while its mode menu is open, the menu actions set
        /// it back, and OnNavigatedTo resets it to true at the end of a normal run.
        /// </summary>
        private bool updateDisplay = true;
        /// <summary>
        /// Parameter objects for the page. SetupDisplay takes each one from the profile by type,
        /// and it stays null when the profile lacks that type. RefreshParams replaces seven of them
        /// with values read from the device, while FunctionRuleParameter,
        /// ScheduleAndSetTemperatureParameter and SetpointRangeParameter keep the profile's values.
        /// </summary>
        HeatingModeParameter _heatingModeParameter;
        FunctionRuleParameter _functionRuleParameter;
        AdvanceHeatingParameter _advanceHeatingParameter;
        RunbackParameter _runbackParameter;
        RunbackTimeParameter _runbackTimeParameter;
        AwayModeParameter _awayModeParameter;
        CurrentSetTemperatureParameter _currentSetTemperatureParameter;
        ScheduleAndSetTemperatureParameter _scheduleAndSetTemperatureParameter;
        private RunbackSetpointParameter runbackSetpointParameter;
        SetpointRangeParameter _setpointRangeParameter;
        /// <summary>
        /// True when the profile comes from the server rather than a connected appliance. Every
        /// Write method then changes the local parameter objects instead of writing over Bluetooth,
        /// and reconnect handling is skipped.
        /// </summary>
        bool _isServerProfile;
        /// <summary>
        /// Passed on to the schedule settings page; nothing else here acts on it.
        /// </summary>
        bool _isDefaultProfile;

        /// <summary>
        /// Hands navigation, dialog messages and the Bluetooth service to the base class and binds
        /// each ICommand to its handler; no parameters are loaded until Initialize runs.
        /// </summary>
        public ProductModePageViewModel(INavigationService navigationService,
            ContextMessages dialogContext,
            DialogMessages dialogMessages,
            BLEService bleService) : base(navigationService, dialogMessages, bleService)
        {
            _dialogContext = dialogContext;

            // Each handler is async void and catches its own exceptions, since nothing awaits an
            // ICommand execution.
            CloseCommand = new Command(ExecuteCloseCommand);
            OpenChangeTemperatureCommand = new Command(ExecuteOpenChangeTemperatureCommand);
            OpenInfoCommand = new Command(ExecuteOpenInfoCommand);
            OpenChangeModeCommand = new Command(ExecuteOpenChangeModeCommand);
            OpenSchedulesSettingsCommand = new Command(ExecuteOpenSchedulesSettingsCommand);
            AdvanceCommand = new Command(ExecuteAdvanceCommand);
            RefreshModeCommand = new Command(ExecuteRefreshModeCommand);
            StopBoostCommand = new Command(ExecuteStopBoostCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand OpenChangeTemperatureCommand { get; set; }
        public ICommand OpenInfoCommand { get; set; }
        public ICommand OpenChangeModeCommand { get; set; }
        public ICommand AdvanceCommand { get; set; }
        public ICommand StopBoostCommand { get; set; }
        public ICommand OpenSchedulesSettingsCommand { get; set; }
        public ICommand RefreshModeCommand { get; set; }

        /// <summary>
        /// Replacing the profile does not by itself reload the parameter properties; only
        /// SetupDisplay reads them from the profile.
        /// </summary>
        public ToolkitProfile SelectedToolkitProfile
        {
            get => _selectedToolkitProfile;
            set => SetProperty(ref _selectedToolkitProfile, value);
        }
        public HeatingModeParameter HeatingModeParameter
        {
            get => _heatingModeParameter;
            set => SetProperty(ref _heatingModeParameter, value);
        }
        public FunctionRuleParameter FunctionRuleParameter
        {
            get => _functionRuleParameter;
            set => SetProperty(ref _functionRuleParameter, value);
        }
        public AdvanceHeatingParameter AdvanceHeatingParameter
        {
            get => _advanceHeatingParameter;
            set => SetProperty(ref _advanceHeatingParameter, value);
        }
        public RunbackParameter RunbackParameter
        {
            get => _runbackParameter;
            set => SetProperty(ref _runbackParameter, value);
        }
        public RunbackTimeParameter RunbackTimeParameter
        {
            get => _runbackTimeParameter;
            set => SetProperty(ref _runbackTimeParameter, value);
        }
        public AwayModeParameter AwayModeParameter
        {
            get => _awayModeParameter;
            set => SetProperty(ref _awayModeParameter, value);
        }
        public CurrentSetTemperatureParameter CurrentSetTemperatureParameter
        {
            get => _currentSetTemperatureParameter;
            set => SetProperty(ref _currentSetTemperatureParameter, value);
        }
        public ScheduleAndSetTemperatureParameter ScheduleAndSetTemperatureParameter
        {
            get => _scheduleAndSetTemperatureParameter;
            set => SetProperty(ref _scheduleAndSetTemperatureParameter, value);
        }
        public RunbackSetpointParameter RunbackSetpointParameter
        {
            get => runbackSetpointParameter;
            set => SetProperty(ref runbackSetpointParameter, value);
        }
        public SetpointRangeParameter SetpointRangeParameter
        {
            get => _setpointRangeParameter;
            set => SetProperty(ref _setpointRangeParameter, value);
        }

        public string ActiveTimerMode
        {
            get => _activeTimerMode;
            set => SetProperty(ref _activeTimerMode, value);
        }
        public string CurrentMode
        {
            get => _currentMode;
            set => SetProperty(ref _currentMode, value);
        }
        public string ModeSummary
        {
            get => _modeSummary;
            set => SetProperty(ref _modeSummary, value);
        }
        /// <summary>
        /// Shows the timer block with the active programme, period text and advance button;
        /// UpdateTimerModeDisplay sets it true and most other display branches set it false.
        /// </summary>
        public bool ShowTimerModeView
        {
            get => _showTimerModeView;
            set => SetProperty(ref _showTimerModeView, value);
        }
        public string Temperature
        {
            get => _temperature;
            set => SetProperty(ref _temperature, value);
        }
        public string PeriodStartEndDetail
        {
            get => _periodStartEndDetail;
            set => SetProperty(ref _periodStartEndDetail, value);
        }
        public string AdvanceButtonText
        {
            get => _advanceButtonText;
            set => SetProperty(ref _advanceButtonText, value);
        }
        public bool ShowHeatingMode
        {
            get => _showHeatingMode;
            set => SetProperty(ref _showHeatingMode, value);
        }
        public bool ShowModeSummary
        {
            get => _showModeSummary;
            set => SetProperty(ref _showModeSummary, value);
        }
        public bool ShowSchedules
        {
            get => _showSchedules;
            set => SetProperty(ref _showSchedules, value);
        }
        public bool ShowBoostInfo
        {
            get => _showBoostInfo;
            set => SetProperty(ref _showBoostInfo, value);
        }
        /// <summary>
        /// Localised boosting-for label followed by the remaining time, such as 1h 30m, built by
        /// UpdateDisplay while a boost runs.
        /// </summary>
        public string BoostDetail
        {
            get => _boostDetail;
            set => SetProperty(ref _boostDetail, value);
        }
        public bool IsServerProfile
        {
            get => _isServerProfile;
            set => SetProperty(ref _isServerProfile, value);
        }
        public bool IsDefaultProfile
        {
            get => _isDefaultProfile;
            set => SetProperty(ref _isDefaultProfile, value);
        }

        /// <summary>
        /// True when either the base class check or the selected profile reports a storage heater.
        /// It removes the Manual, Away and Eco entries from the mode menu and is passed to
        /// GetEnumForByte whenever boost durations are decoded.
        /// </summary>
        bool _isStorageHeater => IsStorageHeater() || SelectedToolkitProfile.IsStorageHeater();

        /// <summary>
        /// Runs when the page is created. With a selectedProfile parameter it extracts the
        /// parameter objects and draws the first display; the server and default flags are read
        /// afterwards, which works because SetupDisplay and UpdateDisplay do not consult them. Any
        /// exception is logged and the page stays as far as it got.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                if (parameters.ContainsKey("selectedProfile"))
                {
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("selectedProfile");
                    // SetupDisplay must run first, because UpdateDisplay reads
                    // HeatingModeParameter, RunbackTimeParameter and the other properties it fills
                    // in.
                    SetupDisplay();
                    UpdateDisplay();
                }

                if (parameters.ContainsKey("isServerProfile"))
                {
                    IsServerProfile = parameters.GetValue<bool>("isServerProfile");
                }
                if (parameters.ContainsKey("isDefaultProfile"))
                {
                    IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), typeof(ProductModePageViewModel).ToString());
            }
        }
        /// <summary>
        /// Runs each time the page becomes visible, including on return from SetTemperaturePage,
        /// the mode menu and the schedule page. It first applies any temperature chosen on
        /// SetTemperaturePage, then takes an edited profile, optionally re-reads the device,
        /// redraws and checks the Bluetooth link.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                // Local copy of the field: the refresh branch below can turn it off for this visit
                // only, while the field itself is reset to true at the end.
                var updateDisplay = this.updateDisplay;

                // SetTemperaturePage returns these keys; the value key here is 'Value' with a
                // capital V, while the key sent in ExecuteOpenChangeTemperatureCommand is 'value'.
                if (parameters.ContainsKey("setTemperatureMode") &&
                    parameters.ContainsKey("Value"))
                {
                    // The picker returns a double, rounded to the nearest whole degree. For
                    // example, 21.7 becomes 22 before it is written.
                    var value = (short)Math.Round(parameters.GetValue<double>("Value"), MidpointRounding.AwayFromZero);
                    // The date and duration are read for every mode, but only Away uses the date
                    // and only Boost uses the duration.
                    var mode = parameters.GetValue<eSetTemperatureModes>("setTemperatureMode");
                    var selectedDate = parameters.GetValue<DateTime>("selectedDateTime");
                    var selectedDuration = parameters.GetValue<ERunbackParamTime>("selectedDuration");
                    // Manual and Eco both change only the set temperature; any mode not listed
                    // writes nothing.
                    switch (mode)
                    {
                        case eSetTemperatureModes.Away:
                            // Away writes the temperature together with the until date and puts
                            // the heater into timer-away mode, which also clears any boost and
                            // advance.
                            await WriteAwayModeDetails(value, selectedDate);
                            break;
                        case eSetTemperatureModes.Manual:
                        case eSetTemperatureModes.Eco:
                            await WriteCurrentSetTemperatue(value);
                            break;
                        case eSetTemperatureModes.Boost:
                            // Boost sets both the remaining minutes and the set temperature;
                            // WriteBoostMode maps the duration to minutes.
                            await WriteBoostMode(value, selectedDuration);
                            break;
                    }
                }

                if (parameters.ContainsKey("editedProfile"))
                {
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("editedProfile");
                }

                // Re-reading happens only for device profiles and only when the caller passes
                // refreshParams set to true; a server profile has no appliance to read.
                if (!_isServerProfile && parameters.ContainsKey("refreshParams") && parameters.GetValue<bool>("refreshParams"))
                {
                    await RefreshParams();
                    // RefreshParams already calls UpdateDisplay, so the redraw below is skipped
                    // for this visit.
                    updateDisplay = false;
                }

                if (updateDisplay)
                {
                    UpdateDisplay();
                }

                // _checkIfDeviceIsConnected comes from the base class. The check runs after
                // drawing, so the page already shows the last known values while it waits.
                if (!_isServerProfile && _checkIfDeviceIsConnected)
                {
                    await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
                }
                // Restores the default so the next return to this page redraws unless something
                // clears the flag again.
                this.updateDisplay = true;
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(ProductModePageViewModel).ToString());
            }
        }

        /// <summary>
        /// Reads seven parameters from the connected appliance in one call, replaces the matching
        /// properties with what came back, then redraws. IsRefreshing is true for the duration and
        /// is cleared in finally even if the read throws. Exceptions are logged here and not
        /// rethrown.
        /// </summary>
        public async Task RefreshParams()
        {
            try
            {
                IsRefreshing = true;

                // The current objects are passed as the list of parameters to read; the Bluetooth
                // service decides what comes back.
                var result = await _bleService.ReadBluetoothParameters(new List<BluetoothParameter> { AdvanceHeatingParameter, AwayModeParameter, HeatingModeParameter, CurrentSetTemperatureParameter, RunbackSetpointParameter, RunbackParameter, RunbackTimeParameter });
                // Each property is looked up by type in the result, so a type missing from the
                // result leaves that property null.
                AdvanceHeatingParameter = result.BluetoothParameters.OfType<AdvanceHeatingParameter>().FirstOrDefault();
                AwayModeParameter = result.BluetoothParameters.OfType<AwayModeParameter>().FirstOrDefault();
                HeatingModeParameter = result.BluetoothParameters.OfType<HeatingModeParameter>().FirstOrDefault();
                CurrentSetTemperatureParameter = result.BluetoothParameters.OfType<CurrentSetTemperatureParameter>().FirstOrDefault();
                RunbackSetpointParameter = result.BluetoothParameters.OfType<RunbackSetpointParameter>().FirstOrDefault();
                RunbackParameter = result.BluetoothParameters.OfType<RunbackParameter>().FirstOrDefault();
                RunbackTimeParameter = result.BluetoothParameters.OfType<RunbackTimeParameter>().FirstOrDefault();

                // Redraws from the fresh values, which is why OnNavigatedTo skips its own
                // UpdateDisplay after a refresh.
                UpdateDisplay();
            }
            catch (System.Exception ex)
            {
                Logger.LogException(ex, nameof(RefreshParams), typeof(ProductModePageViewModel).ToString());
            }
            finally
            {
                IsRefreshing = false;
            }
        }
        /// <summary>
        /// Nothing extra is done once the base class reports a connection; the task completes at
        /// once.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }
        /// <summary>
        /// For a device profile, a dropped link triggers a reconnect attempt through the base class
        /// in Reconnect mode; a server profile ignores the event.
        /// </summary>
        public override async Task DeviceConnectionLost()
        {
            if (!_isServerProfile)
            {
                await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect, false);
            }
        }
        /// <summary>
        /// When the base class gives up on the link, a device profile leaves this page by
        /// navigating two levels up with Prism's relative '../../' path.
        /// </summary>
        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            if (!_isServerProfile)
            {
                await NavigationService.NavigateAsync("../../");
            }
        }
        /// <summary>
        /// Copies the profile's parameters into the bindable properties, taking the first parameter
        /// of each type; a type the profile lacks gives null.
        /// </summary>
        void SetupDisplay()
        {
            AdvanceHeatingParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<AdvanceHeatingParameter>().FirstOrDefault();
            AwayModeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<AwayModeParameter>().FirstOrDefault();
            HeatingModeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<HeatingModeParameter>().FirstOrDefault();
            CurrentSetTemperatureParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<CurrentSetTemperatureParameter>().FirstOrDefault();
            ScheduleAndSetTemperatureParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<ScheduleAndSetTemperatureParameter>().FirstOrDefault();
            RunbackSetpointParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RunbackSetpointParameter>().FirstOrDefault();
            FunctionRuleParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<FunctionRuleParameter>().FirstOrDefault();
            RunbackParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RunbackParameter>().FirstOrDefault();
            RunbackTimeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RunbackTimeParameter>().FirstOrDefault();
            SetpointRangeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SetpointRangeParameter>().FirstOrDefault();

            // The heating-mode block appears only when the profile has a HeatingModeParameter, and
            // the schedules entry only when it has a ScheduleAndSetTemperatureParameter.
            ShowHeatingMode = HeatingModeParameter != null;
            ShowSchedules = ScheduleAndSetTemperatureParameter != null;
        }
        /// <summary>
        /// Opens the schedule settings with the profile, both profile flags and the appliance.
        /// CanNavigate is cleared before the await and restored in finally, so repeated taps while
        /// the page opens are ignored; the other commands use the same guard.
        /// </summary>
        private async void ExecuteOpenSchedulesSettingsCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "toolkitProfile", SelectedToolkitProfile },
                        { "isServerProfile", _isServerProfile },
                        { "isDefaultProfile", IsDefaultProfile },
                        { "appliance", Appliance }
                    };
                    Logger.LogEvent($"Opening product scheudule settings. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}", nameof(ExecuteOpenSchedulesSettingsCommand), typeof(ProductModePageViewModel).ToString());
                    await NavigationService.NavigateAsync("ScheduleSettingsPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenSchedulesSettingsCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Goes back and hands the held profile to the previous page under 'editedProfile', the
        /// same key OnNavigatedTo reads on this page.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        { "editedProfile", SelectedToolkitProfile }
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Chooses the set-temperature dialog that fits the current state and opens
        /// SetTemperaturePage with its limits. A running boost takes priority over the heating
        /// mode. The chosen value returns through OnNavigatedTo under setTemperatureMode and Value.
        /// </summary>
        private async void ExecuteOpenChangeTemperatureCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                // Defaults used by any branch that does not override them: manual mode, 7 to 30
                // degrees, an until date one hour ahead, a 30-minute boost with 240 minutes as the
                // upper duration, and both temperature and duration adjustable.
                eSetTemperatureModes mode = eSetTemperatureModes.Manual;
                int min = 7;
                int max = 30;
                int value = 7;
                DateTime selectedDate = DateTime.Now.AddHours(1);
                ERunbackParamTime selectedDuration = ERunbackParamTime.ThirtyMins;
                ERunbackParamTime maxDuration = ERunbackParamTime.TwoFortyMins;
                bool allowChangeTemperature = true;
                bool allowChangeDuration = true;
                bool showDateTime = false;
                bool showBoostDuration = false;
                // Stays false unless a branch finds something the user may change; while it is
                // false, no page opens.
                bool updateTemperature = false;
                try
                {
                    // A positive remaining boost time means a boost is running whatever
                    // HeatingModeParameter says, the same order UpdateDisplay uses.
                    if (RunbackTimeParameter != null && RunbackTimeParameter.Mins > 0)
                    {
                        mode = eSetTemperatureModes.Boost;
                        min = 7;
                        // The boost ceiling is the runback setpoint when known, otherwise 30; for
                        // example, a runback setpoint of 25 limits the picker to 7 to 25.
                        max = RunbackSetpointParameter?.Temperature ?? 30;
                        value = CurrentSetTemperatureParameter.Temperature;
                        // Selected and maximum duration both come from the configured runback
                        // duration, so the picker starts at its limit; GetEnumForByte also takes
                        // the storage-heater flag.
                        selectedDuration = RunbackParameter.GetEnumForByte(RunbackParameter.Duration, this._isStorageHeater);
                        maxDuration = RunbackParameter.GetEnumForByte(RunbackParameter.Duration, this._isStorageHeater);
                        showBoostDuration = true;
                        // Missing function rules count as adjustable. Only when both duration and
                        // temperature are locked is the page skipped and a message shown instead.
                        allowChangeDuration = FunctionRuleParameter?.BoostDurationAdjustable ?? true;
                        allowChangeTemperature = FunctionRuleParameter?.BoostTemperatureAdjustable ?? true;
                        updateTemperature = allowChangeDuration || allowChangeTemperature;
                        if (!updateTemperature)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.OptionUnavailableBoostTemperatureAndDurationLocked, true);
                        }
                    }
                    else
                    {
                        // No boost is running, so the heating mode picks the dialog. Timer
                        // programmes other than Away, Frost, Standby and unknown modes leave
                        // updateTemperature false, so nothing opens.
                        var heatingmodeparam = HeatingModeParameter.Mode;
                        switch (heatingmodeparam)
                        {
                            case EHeatingModeParamMode.Timer:
                                var timermodeparam = HeatingModeParameter.TimerMode;
                                // Away shows the date picker, is limited to 7 to 18 degrees, and
                                // starts from the stored away temperature and until date.
                                if (timermodeparam == EHeatingModeParamTimerMode.Away)
                                {
                                    mode = eSetTemperatureModes.Away;
                                    min = 7;
                                    max = 18;
                                    value = AwayModeParameter.Temperature;
                                    selectedDate = AwayModeParameter.AwayUntilDate;
                                    showDateTime = true;
                                    updateTemperature = true;
                                }
                                break;
                            // Boost as a heating mode with no remaining minutes shows the duration
                            // from the runback parameter, with the default 240 minutes as its
                            // upper bound.
                            case EHeatingModeParamMode.Boost:

                                mode = eSetTemperatureModes.Boost;
                                min = 7;
                                max = 30;
                                value = CurrentSetTemperatureParameter.Temperature;
                                // Here allowChangeTemperature stays at its default true; the
                                // function rule only decides whether the page opens at all.
                                updateTemperature = FunctionRuleParameter?.BoostTemperatureAdjustable ?? true;
                                selectedDuration = RunbackParameter.GetEnumForByte(RunbackParameter.Duration, this._isStorageHeater);
                                showBoostDuration = true;
                                break;
                            // Eco allows 8 to 19 and Manual allows 20 to 30, each starting from
                            // the current set temperature.
                            case EHeatingModeParamMode.Eco:
                                mode = eSetTemperatureModes.Eco;
                                min = 8;
                                max = 19;
                                value = CurrentSetTemperatureParameter.Temperature;
                                updateTemperature = true;
                                break;
                            case EHeatingModeParamMode.Manual:
                                mode = eSetTemperatureModes.Manual;
                                min = 20;
                                max = 30;
                                value = CurrentSetTemperatureParameter.Temperature;
                                updateTemperature = true;
                                break;
                        }
                    }

                    // All chosen limits and flags go to SetTemperaturePage, together with
                    // SetpointRangeParameter, which may be null.
                    if (updateTemperature)
                    {
                        var navParam = new NavigationParameters
                        {
                            { "setTemperatureMode", mode },
                            {"min", min},
                            {"max", max},
                            {"value", value},
                            {"showDateTime", showDateTime },
                            {"showBoostDuration", showBoostDuration },
                            {"selectedDateTime", selectedDate },
                            {"selectedDuration", selectedDuration},
                            {"allowChangeTemperature", allowChangeTemperature},
                            {"allowChangeDuration", allowChangeDuration},
                            {"maxDuration", maxDuration },
                            {"checkForMinMax", true },
                            { "setpointRangeParameter", SetpointRangeParameter}
                        };

                        await NavigationService.NavigateAsync("SetTemperaturePage", navParam);
                    }
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenChangeTemperatureCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Opens the information page under the same CanNavigate guard as the other commands.
        /// </summary>
        private async void ExecuteOpenInfoCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("ProductModeInfoPage");
                }
                catch (System.Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenInfoCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Shows a context menu of heating modes; each entry writes its mode to the appliance, or
        /// to the server profile, and redraws. The updateDisplay field is cleared first so
        /// OnNavigatedTo skips its redraw when the menu closes; the chosen action redraws itself
        /// and sets the field back.
        /// </summary>
        private async void ExecuteOpenChangeModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                updateDisplay = false;
                try
                {
                    Logger.LogEvent($"Opening change mode context. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}", nameof(ExecuteOpenChangeModeCommand), typeof(ProductModePageViewModel).ToString());
                    var config = new ContextDialogConfig
                    {
                        ShowLines = false
                    };
                    // Menu entries in display order: Timer, then Manual and Away for non-storage
                    // heaters, Boost, Eco for non-storage heaters, and Frost. A storage heater
                    // therefore sees Timer, Boost and Frost.
                    ObservableCollection<ContextDialogItem> timeItems = new ObservableCollection<ContextDialogItem>();

                    // Timer opens a second menu with the three timer programmes instead of writing
                    // anything itself.
                    timeItems.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.Timer,
                        Action = async () =>
                        {
                            // The submenu sets CloseAutomaticallyWhenPressingButtons to false, so
                            // each of its entries closes it with GoBackAsync after the write.
                            ContextDialogConfig modeConfig = new ContextDialogConfig()
                            {
                                ShowLines = false,
                                CloseAutomaticallyWhenPressingButtons = false
                            };

                            ObservableCollection<ContextDialogItem> modeItems = new ObservableCollection<ContextDialogItem>();
                            modeItems.Add(new ContextDialogItem
                            {
                                Text = LanguageResources.UserTimer,
                                Action = async () =>
                                {
                                    // Timer programmes are written without a temperature, the
                                    // default 0, so WriteHeatingMode neither clamps nor sends one.
                                    await WriteHeatingMode(EHeatingModeParamMode.Timer, EHeatingModeParamTimerMode.UserTimer);
                                    await NavigationService.GoBackAsync();
                                }
                            });
                            modeItems.Add(new ContextDialogItem
                            {
                                Text = LanguageResources.HomeAllDay,
                                Action = async () =>
                                {
                                    await WriteHeatingMode(EHeatingModeParamMode.Timer, EHeatingModeParamTimerMode.HomeAllDay);
                                    await NavigationService.GoBackAsync();
                                }
                            });
                            modeItems.Add(new ContextDialogItem
                            {
                                Text = LanguageResources.OutAllDay,
                                Action = async () =>
                                {
                                    await WriteHeatingMode(EHeatingModeParamMode.Timer, EHeatingModeParamTimerMode.OutAllDay);
                                    await NavigationService.GoBackAsync();
                                }
                            });
                            modeConfig.ContextItems = modeItems;
                            var modeContextParam = new NavigationParameters
                            {
                                { "config", modeConfig }
                            };
                            await NavigationService.NavigateAsync("CommonContextDialog", modeContextParam);
                            // Set after the submenu navigation returns, so the next return to this
                            // page redraws again.
                            updateDisplay = true;
                        },
                        Icon = "ic_shedule"
                    });

                    if (!_isStorageHeater)
                    {
                        ContextDialogItem manualOption = new ContextDialogItem
                        {
                            Text = LanguageResources.Manual,
                            Action = async () =>
                            {
                                // Manual starts at 21 degrees, clamped to the setpoint range
                                // inside WriteHeatingMode, which also refreshes and redraws in its
                                // finally before UpdateDisplay runs here.
                                await WriteHeatingMode(EHeatingModeParamMode.Manual, EHeatingModeParamTimerMode.Unknown, 21);
                                UpdateDisplay();
                                updateDisplay = true;
                            },
                            Icon = "ic_manual"
                        };
                        // A setpoint range whose maximum is below 20 cannot hold a manual
                        // temperature, since manual spans 20 to 30, so the entry is disabled. With
                        // no range the lifted comparison is false and the entry stays enabled; Max
                        // 19 disables it, Max 20 does not.
                        if (SetpointRangeParameter?.Max < 20)
                        {
                            manualOption.IsEnabled = false;
                        }
                        timeItems.Add(manualOption);

                        timeItems.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.Away,
                            Action = async () =>
                            {
                                // Away is set at once at 7 degrees until one hour from now; both
                                // can be changed later through the change-temperature command.
                                await WriteAwayModeDetails(7, DateTime.Now.AddHours(1));
                                UpdateDisplay();
                                updateDisplay = true;
                            },
                            Icon = "ic_away"
                        });
                    }

                    ContextDialogItem boostOption = new ContextDialogItem
                    {
                        Text = LanguageResources.Boost,
                        Action = async () =>
                        {
                            // Boost length defaults to 240 minutes and is replaced by the
                            // profile's runback duration when a RunbackParameter exists.
                            var duration = ERunbackParamTime.TwoFortyMins;
                            if (RunbackParameter != null)
                            {
                                duration = RunbackParameter.GetEnumForByte(RunbackParameter.Duration,this._isStorageHeater);
                            }
                            // Boost temperature is the runback setpoint, or 21 when there is none;
                            // WriteBoostMode clamps it to the setpoint range.
                            await WriteBoostMode(RunbackSetpointParameter != null ? RunbackSetpointParameter.Temperature : (short)21, duration);
                            UpdateDisplay();
                            updateDisplay = true;
                        },
                        Icon = "ic_boost"
                    };
                    // Boost is disabled only when a RunbackParameter exists and reports IsActive
                    // false; with no parameter the nullable comparison is false and the entry
                    // stays enabled.
                    if (RunbackParameter?.IsActive == false)
                    {
                        boostOption.IsEnabled = false;
                    }
                    timeItems.Add(boostOption);
                    if (!_isStorageHeater)
                    {
                        timeItems.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.Eco,
                            Action = async () =>
                            {
                                // Eco starts at 18 degrees, clamped inside WriteHeatingMode as
                                // well.
                                await WriteHeatingMode(EHeatingModeParamMode.Eco, EHeatingModeParamTimerMode.Unknown, 18);
                                UpdateDisplay();
                                updateDisplay = true;
                            },
                            Icon = "ic_eco"
                        });
                    }

                    timeItems.Add(new ContextDialogItem
                    {
                        Text = LanguageResources.Frost,
                        Action = async () =>
                        {
                            // Frost passes 7 degrees: a device write sends it, but
                            // WriteHeatingMode leaves the local set temperature unchanged for
                            // Frost, and UpdateDisplay shows a fixed 7 for that mode.
                            await WriteHeatingMode(EHeatingModeParamMode.Frost, EHeatingModeParamTimerMode.Unknown, 7);
                            UpdateDisplay();
                            updateDisplay = true;
                        },
                        Icon = "ic_frost"
                    });
                    config.ContextItems = timeItems;
                    var contextParam = new NavigationParameters
                    {
                        { "config", config }
                    };
                    // The menu opens inside the CanNavigate guard, which is restored once this
                    // navigation call returns.
                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenChangeModeCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Turns the parameter objects into the page texts and visibility flags. A running boost is
        /// handled first; otherwise the heating mode, and in timer mode the timer programme,
        /// selects the texts. It reads HeatingModeParameter, CurrentSetTemperatureParameter,
        /// AwayModeParameter and ScheduleAndSetTemperatureParameter directly, so these must be
        /// populated for the branch in use.
        /// </summary>
        private void UpdateDisplay()
        {
            //setting boost up here as it would override whatever is returned by the timer settings
            if (RunbackTimeParameter != null && RunbackTimeParameter.Mins > 0)
            {
                CurrentMode = LanguageResources.Boost;
                ModeSummary = LanguageResources.Temperature;
                // Remaining minutes are shown as hours and minutes: 90 becomes '1h 30m', while 45
                // has no hour part and becomes '45m'.
                var timeSpan = TimeSpan.FromMinutes(RunbackTimeParameter.Mins);
                string boostingFor;
                if (timeSpan.Hours > 0)
                {
                    boostingFor = $"{timeSpan.Hours}h {timeSpan.Minutes}m";
                }
                else
                {
                    boostingFor = $"{timeSpan.Minutes}m";
                }

                BoostDetail = LanguageResources.BoostingFor + " " + boostingFor;
                // During a boost the shown temperature is the current set temperature, which
                // WriteBoostMode sets to the boost temperature.
                Temperature = CurrentSetTemperatureParameter.Temperature.ToString();

                // Boost hides the timer block even when the heating mode is Timer.
                ShowTimerModeView = false;
                ShowModeSummary = true;
                ShowBoostInfo = true;
            }
            else
            {
                switch (HeatingModeParameter.Mode)
                {
                    case EHeatingModeParamMode.Timer:
                        switch (HeatingModeParameter.TimerMode)
                        {
                            case EHeatingModeParamTimerMode.Away:
                                string awayUntilDateText = string.Empty;
                                // An until date more than a day away is shown with its date;
                                // anything sooner shows only the time. For example, away until
                                // 18:30 later today shows '18:30', and a date three days out shows
                                // the full dd/MM/yyyy HH:mm form.
                                if (AwayModeParameter.AwayUntilDate > DateTime.Now.AddDays(1))
                                {
                                    awayUntilDateText = AwayModeParameter.AwayUntilDate.ToString("dd/MM/yyyy HH:mm");
                                }
                                else
                                {
                                    // TimeOfDay is a TimeSpan, so the colon is escaped in its
                                    // custom format string.
                                    awayUntilDateText = AwayModeParameter.AwayUntilDate.TimeOfDay.ToString("hh\\:mm");
                                }

                                CurrentMode = LanguageResources.Away;
                                ModeSummary = LanguageResources.Until + " " + awayUntilDateText;
                                Temperature = AwayModeParameter.Temperature.ToString();
                                ShowTimerModeView = false;
                                ShowModeSummary = true;
                                ShowBoostInfo = false;
                                break;
                            case EHeatingModeParamTimerMode.OutAllDay:
                                // Each timer programme has its own schedule details in
                                // ScheduleAndSetTemperatureParameter; the matching details and
                                // label go to UpdateTimerModeDisplay.
                                UpdateTimerModeDisplay(ScheduleAndSetTemperatureParameter.OutAllDayTimer, LanguageResources.OutAllDay);
                                break;
                            case EHeatingModeParamTimerMode.UserTimer:
                                UpdateTimerModeDisplay(ScheduleAndSetTemperatureParameter.UserTimer, LanguageResources.UserTimer);
                                break;
                            case EHeatingModeParamTimerMode.HomeAllDay:

                                UpdateTimerModeDisplay(ScheduleAndSetTemperatureParameter.HomeAllDayTimer, LanguageResources.HomeAllDay);
                                break;
                        }

                        break;
                    // Standby shows no mode summary or boost info.
                    case EHeatingModeParamMode.Standby:
                        CurrentMode = LanguageResources.Standby;
                        ModeSummary = LanguageResources.Temperature;
                        ShowModeSummary = false;
                        ShowBoostInfo = false;
                        break;
                    case EHeatingModeParamMode.Eco:
                        CurrentMode = LanguageResources.Eco;
                        ModeSummary = LanguageResources.Temperature;
                        Temperature = CurrentSetTemperatureParameter.Temperature.ToString();
                        ShowTimerModeView = false;
                        ShowModeSummary = true;
                        ShowBoostInfo = false;
                        break;
                    case EHeatingModeParamMode.Frost:
                        CurrentMode = LanguageResources.Frost;
                        ModeSummary = LanguageResources.Temperature;
                        // Frost is shown as 7 whatever the stored set temperature is.
                        Temperature = 7.ToString();
                        ShowTimerModeView = false;
                        ShowModeSummary = true;
                        ShowBoostInfo = false;
                        break;
                    case EHeatingModeParamMode.Manual:
                        CurrentMode = LanguageResources.Manual;
                        ModeSummary = LanguageResources.Temperature;
                        Temperature = CurrentSetTemperatureParameter.Temperature.ToString();
                        ShowTimerModeView = false;
                        ShowModeSummary = true;
                        ShowBoostInfo = false;
                        break;
                    // Any other mode, including an unrecognised value, shows Unknown and hides the
                    // summary, timer and boost blocks.
                    default:
                        CurrentMode = LanguageResources.Unknown;
                        ModeSummary = LanguageResources.Temperature;
                        ShowModeSummary = false;
                        ShowTimerModeView = false;
                        ShowBoostInfo = false;
                        break;
                }
            }
        }
        /// <summary>
        /// Fills the timer block for one timer programme from its current and next periods,
        /// depending on whether advance is on. Advance inverts the timer's present state, so the
        /// period text and button label swap between the two cases.
        /// </summary>
        private void UpdateTimerModeDisplay(TimerModeDetails timerModeDetails, string activeTimerMode)
        {
            switch (AdvanceHeatingParameter.AdvanceMode)
            {
                case EAdvanceHeatingParamMode.Off:
                    CurrentMode = LanguageResources.Timer;
                    ActiveTimerMode = activeTimerMode;
                    // Advance off and inside a period: heating runs until that period ends, and
                    // the button offers to turn it off now.
                    if (timerModeDetails.CurrentPeriod != null)
                    {
                        PeriodStartEndDetail = $"{LanguageResources.HeatingOnUntil} {timerModeDetails.CurrentPeriod.Period.EndTime:hh\\:mm}";
                        AdvanceButtonText = LanguageResources.TurnOffNowUppercase;
                    }
                    else
                    {
                        // Outside a period the text gives the next start, or plain heating-off
                        // when no next period is known, and the button offers to turn heating on.
                        if (timerModeDetails.NextPeriod != null)
                        {
                            PeriodStartEndDetail = LanguageResources.HeatingOffNextOn + " " + GetNextPeriodText(timerModeDetails.NextPeriod);
                        }
                        else
                        {
                            PeriodStartEndDetail = LanguageResources.HeatingOff;
                        }

                        AdvanceButtonText = LanguageResources.TurnOnNowCaps;
                    }

                    ShowTimerModeView = true;
                    ShowModeSummary = true;
                    ShowBoostInfo = false;
                    break;
                case EAdvanceHeatingParamMode.On:
                    CurrentMode = LanguageResources.Timer;
                    ActiveTimerMode = activeTimerMode;
                    // The advanced state is marked by appending the localised Advanced label in
                    // brackets to the programme name.
                    ActiveTimerMode += " (" + LanguageResources.Advanced + ")";

                    // Advance on inside a period means heating is off early, so the text points to
                    // the next period and the button offers to turn heating on again.
                    if (timerModeDetails.CurrentPeriod != null)
                    {
                        if (timerModeDetails.NextPeriod != null)
                        {
                            PeriodStartEndDetail = LanguageResources.HeatingOffNextOn + " " + GetNextPeriodText(timerModeDetails.NextPeriod);
                        }
                        else
                        {
                            PeriodStartEndDetail = LanguageResources.HeatingOff;
                        }
                        AdvanceButtonText = LanguageResources.TurnOnNowCaps;
                    }
                    else
                    {
                        // Advance on outside a period means heating is on early and runs until the
                        // end of the next period, so the button offers to turn it off.
                        if (timerModeDetails.NextPeriod != null)
                        {
                            PeriodStartEndDetail = $"{LanguageResources.HeatingOnUntil} {timerModeDetails.NextPeriod.Period.EndTime:hh\\:mm}";
                        }
                        else
                        {
                            PeriodStartEndDetail = LanguageResources.HeatingOff;
                        }
                        AdvanceButtonText = LanguageResources.TurnOffNowUppercase;
                    }

                    ShowTimerModeView = true;
                    ShowModeSummary = true;
                    ShowBoostInfo = false;
                    break;
                // An unknown advance mode hides the timer block and shows Unknown.
                default:
                    CurrentMode = LanguageResources.Unknown;
                    ModeSummary = LanguageResources.Temperature;
                    ShowModeSummary = false;
                    ShowTimerModeView = false;
                    ShowBoostInfo = false;
                    break;
            }
        }
        /// <summary>
        /// Describes when the next period starts. Tomorrow gives the tomorrow label and time,
        /// another day gives the short day name, two spaces and the time, and any other value gives
        /// the at label and time. A day not matched in the inner switch leaves the day part empty.
        /// </summary>
        private string GetNextPeriodText(PeriodInfo periodInfo)
        {
            switch (periodInfo.TodayTomorrowOther)
            {
                case ETodayTomorrowOther.Tomorrow:
                    return $"{LanguageResources.TomorrowAt} {periodInfo.Period.StartTime:hh\\:mm}";
                case ETodayTomorrowOther.Other:
                    string day = string.Empty;
                    switch (periodInfo.DayOfWeek)
                    {
                        case EDayOfWeek.Monday:
                            day = LanguageResources.Mon;
                            break;
                        case EDayOfWeek.Tuesday:
                            day = LanguageResources.Tues;
                            break;
                        case EDayOfWeek.Wednesday:
                            day = LanguageResources.Wed;
                            break;
                        case EDayOfWeek.Thursday:
                            day = LanguageResources.Thurs;
                            break;
                        case EDayOfWeek.Friday:
                            day = LanguageResources.Fri;
                            break;
                        case EDayOfWeek.Saturday:
                            day = LanguageResources.Sat;
                            break;
                        case EDayOfWeek.Sunday:
                            day = LanguageResources.Sun;
                            break;
                    }
                    // For a period on Wednesday starting at 06:30, this gives the Wednesday
                    // abbreviation followed by two spaces and 06:30.
                    return $"{day}  {periodInfo.Period.StartTime:hh\\:mm}";
                default:
                    return $"{LanguageResources.At} {periodInfo.Period.StartTime:hh\\:mm}";
            }
        }
        /// <summary>
        /// Toggles advance on the timer. It is allowed when the function rules mark advance as
        /// adjustable or the profile's product type name is exactly 'Storage Heater'; otherwise a
        /// locked-option message appears.
        /// </summary>
        private async void ExecuteAdvanceCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if ((FunctionRuleParameter != null && FunctionRuleParameter.AdvanceAdjustable) || SelectedToolkitProfile.ProductTypeName == "Storage Heater")
                    {
                        Logger.LogEvent($"User pressed the advance button. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}", nameof(ExecuteAdvanceCommand), typeof(ProductModePageViewModel).ToString());
                        // On becomes Off and any other value becomes On. WriteAdvance does not
                        // check CanNavigate, which lets it run while this command holds the flag.
                        await WriteAdvance(AdvanceHeatingParameter.AdvanceMode == EAdvanceHeatingParamMode.On ? EAdvanceHeatingParamMode.Off : EAdvanceHeatingParamMode.On);
                        UpdateDisplay();
                    }
                    else
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.OptionUnavailableAdvanceLocked, true);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAdvanceCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Ends a running boost and redraws. WriteStopBoostMode ignores CanNavigate, so it runs
        /// while this command holds the flag.
        /// </summary>
        private async void ExecuteStopBoostCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent($"User pressed the boost button. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}", nameof(ExecuteAdvanceCommand), typeof(ProductModePageViewModel).ToString());
                    await WriteStopBoostMode();
                    UpdateDisplay();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteStopBoostCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Writes a new set temperature. It returns without doing anything when CanNavigate is
        /// false, when there is no CurrentSetTemperatureParameter, or when the value is unchanged,
        /// so callers must not hold the CanNavigate flag themselves.
        /// </summary>
        private async Task WriteCurrentSetTemperatue(short temperature)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (CurrentSetTemperatureParameter != null && CurrentSetTemperatureParameter?.Temperature != temperature)
                    {
                        if (_isServerProfile)
                        {
                            CurrentSetTemperatureParameter.Temperature = temperature;
                        }
                        else
                        {
                            // The loading overlay covers the device lookup and the write and is
                            // dismissed when the using block ends, including when an exception
                            // leaves it.
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Gradient))
                            {
                                var device = _bleService.GetConnectedDevice();

                                if (device == null)
                                {
                                    // A missing connection is turned into an exception so the
                                    // shared catch hands it to HandleError.
                                    throw new DeviceNotConnectedException("No device is connected");
                                }
                                Logger.LogEvent($"Calling appliance to write current set temperature. Old Value: {CurrentSetTemperatureParameter.Temperature}. New Value: {temperature}. Appliance Id: {device?.ApplianceId}", nameof(WriteCurrentSetTemperatue), nameof(ProductModePageViewModel));

                                var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter> { new CurrentSetTemperatureParameter { Temperature = temperature, } });
                                // Any failed parameter is listed as ParamId followed by its key
                                // and raised as an exception, which skips the local assignment
                                // below.
                                if (writeresult.FailedParams.Count > 0)
                                {
                                    string details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Current set temperature: {temperature}. Appliance Id: {device?.ApplianceId}", nameof(WriteCurrentSetTemperatue), nameof(ProductModePageViewModel));
                            }

                            // The local parameter is updated only after a write with no failures,
                            // so the display keeps matching the device.
                            CurrentSetTemperatureParameter.Temperature = temperature;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // HandleError from the base class deals with every failure here, including a
                    // missing device; the flag is restored in finally either way.
                    this.HandleError(ex, nameof(WriteCurrentSetTemperatue), nameof(ProductModePageViewModel), null);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Puts the heater into timer-away mode with the given temperature and end date. The
        /// temperature is first clamped to the setpoint range, so 5 becomes 7 with Min 7. Nothing
        /// happens unless the away, heating mode, advance and boost-time parameters all exist, or
        /// while CanNavigate is false.
        /// </summary>
        private async Task WriteAwayModeDetails(short temperature, DateTime untilDate)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (SetpointRangeParameter != null)
                    {
                        if (temperature > SetpointRangeParameter.Max)
                        {
                            temperature = SetpointRangeParameter.Max;
                        }
                        if (temperature < SetpointRangeParameter.Min)
                        {
                            temperature = SetpointRangeParameter.Min;
                        }
                    }

                    if (AwayModeParameter != null &&
                    HeatingModeParameter != null &&
                    AdvanceHeatingParameter != null &&
                    RunbackTimeParameter != null)
                    {
                        // A server profile gets the same values the device write would send,
                        // applied to the local objects only.
                        if (_isServerProfile)
                        {
                            HeatingModeParameter.Mode = EHeatingModeParamMode.Timer;
                            HeatingModeParameter.TimerMode = EHeatingModeParamTimerMode.Away;
                            RunbackTimeParameter.Mins = 0;
                            AwayModeParameter.Temperature = temperature;
                            AwayModeParameter.AwayUntilDate = untilDate;
                            AwayModeParameter.IsActive = true;
                            AdvanceHeatingParameter.AdvanceMode = EAdvanceHeatingParamMode.Off;
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Gradient))
                            {
                                var device = _bleService.GetConnectedDevice();

                                if (device == null)
                                {
                                    throw new DeviceNotConnectedException("No device is connected");
                                }
                                Logger.LogEvent($"Calling appliance to write away temperature and date. Old Value: Until: {AwayModeParameter.AwayUntilDate}, Temp: {AwayModeParameter.Temperature}. New Value: Until: {untilDate}, Temp: {temperature}. Appliance Id: {device?.ApplianceId}", nameof(WriteAwayModeDetails), nameof(ProductModePageViewModel));
                                // One write sends the away details, the Timer and Away heating
                                // mode, advance off and zero boost minutes, so entering away also
                                // ends any boost or advance.
                                var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>
                                {
                                    new AwayModeParameter
                                    {
                                        Temperature = temperature,
                                        AwayUntilDate = untilDate,
                                        IsActive = true
                                    },
                                    new HeatingModeParameter() { Mode = EHeatingModeParamMode.Timer, TimerMode = EHeatingModeParamTimerMode.Away},
                                    new AdvanceHeatingParameter() { AdvanceMode = EAdvanceHeatingParamMode.Off},
                                    new RunbackTimeParameter() { Mins = 0}
                                });
                                if (writeresult.FailedParams.Count > 0)
                                {
                                    string details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }
                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Away until: {untilDate} at {temperature} degrees. Appliance Id: {device?.ApplianceId}", nameof(WriteAwayModeDetails), nameof(ProductModePageViewModel));

                            }
                            // Mirrors the server branch and runs only after the write succeeded,
                            // so the local state matches what was sent.
                            HeatingModeParameter.Mode = EHeatingModeParamMode.Timer;
                            HeatingModeParameter.TimerMode = EHeatingModeParamTimerMode.Away;
                            RunbackTimeParameter.Mins = 0;
                            AwayModeParameter.Temperature = temperature;
                            AwayModeParameter.AwayUntilDate = untilDate;
                            AwayModeParameter.IsActive = true;
                            AdvanceHeatingParameter.AdvanceMode = EAdvanceHeatingParamMode.Off;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.HandleError(ex, nameof(WriteAwayModeDetails), nameof(ProductModePageViewModel), null);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Writes a heating mode and, when temperature is above zero, a set temperature; zero means
        /// no temperature and skips clamping and sending one. Each write also turns advance off and
        /// clears the boost minutes. The heating mode, set temperature, advance and runback
        /// parameters must exist, and the device is re-read in finally.
        /// </summary>
        private async Task WriteHeatingMode(EHeatingModeParamMode mode,
            EHeatingModeParamTimerMode timerMode = EHeatingModeParamTimerMode.Unknown,
            short temperature = 0)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Clamping example: Eco at 18 with a range of 10 to 16 becomes 16, and Manual
                    // at 21 with Min 22 becomes 22.
                    if (SetpointRangeParameter != null && temperature != 0)
                    {
                        if (temperature > SetpointRangeParameter.Max)
                        {
                            temperature = SetpointRangeParameter.Max;
                        }
                        if (temperature < SetpointRangeParameter.Min)
                        {
                            temperature = SetpointRangeParameter.Min;
                        }
                    }

                    if (HeatingModeParameter != null &&
                        CurrentSetTemperatureParameter != null &&
                        AdvanceHeatingParameter != null &&
                        RunbackParameter != null
                        )
                    {
                        if (_isServerProfile)
                        {
                            HeatingModeParameter.Mode = mode;
                            HeatingModeParameter.TimerMode = timerMode;

                            // Frost keeps the stored set temperature locally, even though a device
                            // write still sends the value.
                            if (temperature > 0 && mode != EHeatingModeParamMode.Frost)
                            {
                                CurrentSetTemperatureParameter.Temperature = temperature;
                            }

                            AdvanceHeatingParameter.AdvanceMode = EAdvanceHeatingParamMode.Off;
                            RunbackTimeParameter.Mins = 0;
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Gradient))
                            {
                                var device = _bleService.GetConnectedDevice();

                                if (device == null)
                                {
                                    throw new DeviceNotConnectedException("No device is connected");
                                }
                                // The temperature part of the log is included only when a
                                // temperature is sent.
                                var tempertaureLog = temperature > 0 ? $"Old temperature: {HeatingModeParameter.Temperature}.  New Temperature: {temperature}." : string.Empty;
                                Logger.LogEvent($"Calling appliance to write heating mode. Old Value: Mode: {HeatingModeParameter.Mode}, Timer Mode: {HeatingModeParameter.TimerMode}" +
                                    $" New Value: Mode: {mode}, Timer Mode: {timerMode}. {tempertaureLog} Appliance Id: {device?.ApplianceId}", nameof(WriteHeatingMode), nameof(ProductModePageViewModel));
                                List<BluetoothParameter> bluetoothParams = new List<BluetoothParameter>
                                {
                                    new HeatingModeParameter() { Mode = mode, TimerMode = timerMode},
                                    new AdvanceHeatingParameter() { AdvanceMode = EAdvanceHeatingParamMode.Off},
                                    new RunbackTimeParameter() { Mins = 0}
                                };
                                // The set temperature is appended only for a positive value, so
                                // timer programme changes send three parameters and the other
                                // modes send four.
                                if (temperature > 0)
                                {
                                    bluetoothParams.Add(new CurrentSetTemperatureParameter { Temperature = temperature });
                                }
                                var writeresult = await _bleService.WriteBluetoothParameters(bluetoothParams);
                                if (writeresult.FailedParams.Count > 0)
                                {
                                    string details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }
                                tempertaureLog = temperature > 0 ? $"at : {temperature} degrees." : string.Empty;
                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Mode: {mode}, Timer Mode: {timerMode} {tempertaureLog}. Appliance Id: {device?.ApplianceId}", nameof(WriteHeatingMode), nameof(ProductModePageViewModel));
                            }
                            HeatingModeParameter.Mode = mode;
                            HeatingModeParameter.TimerMode = timerMode;

                            if (temperature > 0 && mode != EHeatingModeParamMode.Frost)
                            {
                                CurrentSetTemperatureParameter.Temperature = temperature;
                            }

                            AdvanceHeatingParameter.AdvanceMode = EAdvanceHeatingParamMode.Off;
                            RunbackTimeParameter.Mins = 0;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.HandleError(ex, nameof(WriteHeatingMode), nameof(ProductModePageViewModel), null);
                }
                finally
                {
                    // Runs after success and failure alike, and RefreshParams redraws when its
                    // read succeeds, before the flag is released; RefreshParams logs its own
                    // errors.
                    await RefreshParams();
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Starts a boost by writing the remaining minutes and the boost temperature. The duration
        /// enum is turned into minutes: 30, 60, 90, 120, 180 or 240.
        /// </summary>
        private async Task WriteBoostMode(short temperature, ERunbackParamTime duration)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // An unlisted duration leaves 0 minutes, which UpdateDisplay reads as no boost
                    // running.
                    short durationInMins = 0;
                    switch (duration)
                    {
                        case ERunbackParamTime.ThirtyMins:
                            durationInMins = 30;
                            break;
                        case ERunbackParamTime.SixtyMins:
                            durationInMins = 60;
                            break;
                        case ERunbackParamTime.OneTwentyMins:
                            durationInMins = 120;
                            break;
                        case ERunbackParamTime.OneEightyMins:
                            durationInMins = 180;
                            break;
                        case ERunbackParamTime.TwoFortyMins:
                            durationInMins = 240;
                            break;
                        case ERunbackParamTime.NinetyMins:
                            durationInMins = 90;
                            break;
                    }

                    // Clamped like the other writers: 32 with a range of 7 to 30 is sent as 30.
                    if (SetpointRangeParameter != null)
                    {
                        if (temperature > SetpointRangeParameter.Max)
                        {
                            temperature = SetpointRangeParameter.Max;
                        }
                        if (temperature < SetpointRangeParameter.Min)
                        {
                            temperature = SetpointRangeParameter.Min;
                        }
                    }

                    // RunbackSetpointParameter must exist for the write to run, although only the
                    // minutes and set temperature are written.
                    if (RunbackTimeParameter != null && CurrentSetTemperatureParameter != null && RunbackSetpointParameter != null)
                    {
                        if (_isServerProfile)
                        {
                            RunbackTimeParameter.Mins = durationInMins;
                            CurrentSetTemperatureParameter.Temperature = temperature;

                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Gradient))
                            {
                                var device = _bleService.GetConnectedDevice();

                                if (device == null)
                                {
                                    throw new DeviceNotConnectedException("No device is connected");
                                }
                                Logger.LogEvent($"Calling appliance to write boost mode. Duration: {duration}.  Temperature: {temperature}. Appliance Id: {device?.ApplianceId}", nameof(WriteBoostMode), nameof(ProductModePageViewModel));
                                // Only the remaining minutes and the set temperature are sent. The
                                // heating mode is left as it was, and UpdateDisplay shows boost
                                // for as long as the minutes are positive.
                                List<BluetoothParameter> bluetoothParams = new List<BluetoothParameter>
                                {
                                    new RunbackTimeParameter() { Mins = durationInMins},
                                    new CurrentSetTemperatureParameter { Temperature = temperature }
                                };
                                var writeresult = await _bleService.WriteBluetoothParameters(bluetoothParams);
                                if (writeresult.FailedParams.Count > 0)
                                {
                                    string details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                    throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }
                                Logger.LogEvent($"Write result returned ok - assume appliance updated. Temperature {temperature}. Duration {duration}. Appliance Id: {device?.ApplianceId}", nameof(WriteBoostMode), nameof(ProductModePageViewModel));
                            }

                            // Local values follow only after a successful write.
                            RunbackTimeParameter.Mins = durationInMins;
                            CurrentSetTemperatureParameter.Temperature = temperature;
                        }
                    }
                }
                catch (Exception ex)
                {
                    this.HandleError(ex, nameof(WriteBoostMode), nameof(ProductModePageViewModel), null);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
        /// <summary>
        /// Ends a boost by setting its remaining minutes to zero, without checking CanNavigate. A
        /// device profile writes the zero and then re-reads the device, which also redraws. A
        /// server profile has no device to ask, so it works out locally which set temperature the
        /// underlying mode returns to.
        /// </summary>
        private async Task WriteStopBoostMode()
        {
            try
            {
                if (RunbackTimeParameter != null && CurrentSetTemperatureParameter != null)
                {
                    if (_isServerProfile)
                    {
                        RunbackTimeParameter.Mins = 0;

                        short temperature = 0;
                        // Fallbacks per mode: Eco 18; Timer or Manual 21, unless the timer mode is
                        // Away, which uses the away temperature or 7; Frost 7. Any other mode, or
                        // a null heating parameter, leaves 0, and the set temperature is then left
                        // unchanged.
                        switch (HeatingModeParameter?.Mode)
                        {
                            case EHeatingModeParamMode.Eco:
                                temperature = 18;
                                break;
                            case EHeatingModeParamMode.Timer:
                            case EHeatingModeParamMode.Manual:
                                if (HeatingModeParameter.TimerMode == EHeatingModeParamTimerMode.Away)
                                {
                                    temperature = AwayModeParameter != null ? AwayModeParameter.Temperature : (short)7;
                                }
                                else
                                {
                                    temperature = 21;
                                }
                                break;
                            case EHeatingModeParamMode.Frost:
                                temperature = 7;
                                break;
                        }
                        // Clamped to the setpoint range unless no fallback was chosen.
                        if (SetpointRangeParameter != null && temperature != 0)
                        {
                            if (temperature > SetpointRangeParameter.Max)
                            {
                                temperature = SetpointRangeParameter.Max;
                            }
                            if (temperature < SetpointRangeParameter.Min)
                            {
                                temperature = SetpointRangeParameter.Min;
                            }
                        }

                        // Frost stores 7 directly, without the range clamp above.
                        if (HeatingModeParameter.Mode == EHeatingModeParamMode.Frost)
                        {
                            CurrentSetTemperatureParameter.Temperature = 7;
                        }
                        else
                        {
                            if (temperature > 0)
                            {
                                CurrentSetTemperatureParameter.Temperature = temperature;
                            }
                        }
                    }
                    else
                    {
                        // The overlay stays up through the write and the read-back that follows.
                        using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Gradient))
                        {
                            var device = _bleService.GetConnectedDevice();

                            if (device == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }
                            Logger.LogEvent($"Calling appliance to clear boost mode. Duration: 0. Appliance Id: {device?.ApplianceId}", nameof(WriteStopBoostMode), nameof(ProductModePageViewModel));
                            List<BluetoothParameter> bluetoothParams = new List<BluetoothParameter>
                            {
                                new RunbackTimeParameter() { Mins = 0},
                            };
                            var writeresult = await _bleService.WriteBluetoothParameters(bluetoothParams);
                            if (writeresult.FailedParams.Count > 0)
                            {
                                string details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }
                            Logger.LogEvent($"Write result returned ok - assume appliance updated. Boost mode cleared. Appliance Id: {device?.ApplianceId}", nameof(WriteStopBoostMode), nameof(ProductModePageViewModel));
                            // The parameters are read back from the device instead of being worked
                            // out locally, and the read runs while the saving overlay is still
                            // shown.
                            await RefreshParams();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleError(ex, nameof(WriteStopBoostMode), nameof(ProductModePageViewModel), null);
            }
        }
        /// <summary>
        /// Writes the advance mode when it differs from the current one; an unchanged value or a
        /// missing parameter means no write. The local parameter changes only after a successful
        /// device write, and failures go to HandleError.
        /// </summary>
        private async Task WriteAdvance(EAdvanceHeatingParamMode advanceMode)
        {
            try
            {
                if (AdvanceHeatingParameter != null && AdvanceHeatingParameter?.AdvanceMode != advanceMode)
                {
                    if (_isServerProfile)
                    {
                        AdvanceHeatingParameter.AdvanceMode = advanceMode;
                    }
                    else
                    {
                        using (_dialogs.Loading(LanguageResources.Saving, null, null, true, MaskType.Gradient))
                        {
                            var device = _bleService.GetConnectedDevice();

                            if (device == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }
                            Logger.LogEvent($"Calling appliance to write advance mode. Old Value: {AdvanceHeatingParameter.AdvanceMode}. New Value: {advanceMode}. Appliance Id: {device?.ApplianceId}", nameof(WriteAdvance), nameof(ProductModePageViewModel));
                            var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter>
                        {
                            new AdvanceHeatingParameter {AdvanceMode = advanceMode},
                        });
                            if (writeresult.FailedParams.Count > 0)
                            {
                                string details = string.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }
                            Logger.LogEvent($"Write result returned ok - assume appliance updated. Advance mode: {advanceMode}. Appliance Id: {device?.ApplianceId}", nameof(WriteAdvance), nameof(ProductModePageViewModel));
                        }
                        AdvanceHeatingParameter.AdvanceMode = advanceMode;
                    }
                }
            }
            catch (Exception ex)
            {
                this.HandleError(ex, nameof(WriteAdvance), nameof(ProductModePageViewModel), null);
            }
        }
        /// <summary>
        /// Manual refresh: re-reads the device parameters under the CanNavigate guard;
        /// RefreshParams already catches and logs its own errors.
        /// </summary>
        private async void ExecuteRefreshModeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await RefreshParams();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAdvanceCommand), typeof(ProductModePageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
