/*
 * Backs a page that edits a profile's boost (runback) settings: whether boost is on, how long it
 * may last, and its temperature. Initialize takes the profile from the navigation parameters, and
 * SetupDisplay pulls the matching parameter objects out of it and sets the visibility flags and
 * the duration label. For a server profile, each edit changes those objects directly. Otherwise, a
 * fresh parameter is first written to the connected appliance over Bluetooth, and the local object
 * is updated only when nothing failed. Duration is picked in a context dialog, while temperature
 * is picked on another page whose result comes back through OnNavigatedTo.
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
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using Prism.Common;
using Prism.Navigation;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;

namespace ConfigR.ViewModels
{
    public class BoostSettingsPageViewModel : BaseViewModelWithBLE
    {
        private readonly ContextMessages _dialogContext;
        private bool _isDefaultProfile;
        /// <summary>
        /// When true, edits only change the in-memory profile and no Bluetooth write or reconnect
        /// is attempted; set from the "isServerProfile" navigation parameter.
        /// </summary>
        private bool _isServerProfile;
        /// <summary>
        /// Localized label for the current boost duration, filled by UpdateDisplay; it stays null
        /// until a duration maps to one of the four known options.
        /// </summary>
        private string _maxBoostDuration;
        private RunbackParameter _runbackParameter;
        private RunbackSetpointParameter _runbackSetpointParameter;
        private RunbackTimeParameter _runbackTimeParameter;
        /// <summary>
        /// Bound state of the boost switch; it is set from the profile in SetupDisplay and reset to
        /// the old state when a toggle write fails.
        /// </summary>
        private bool _runbackToggleValue;
        private ToolkitProfile _selectedToolkitProfile;
        private SetpointRangeParameter _setpointRangeParameter;
        private bool _showRunback;
        private bool _showRunbackDuration;
        private bool _showRunbackTemperature;

        public BoostSettingsPageViewModel(
            INavigationService navigationService,
            ContextMessages dialogContext,
            DialogMessages dialogMessages,
            BLEService bleService
        )
            : base(navigationService, dialogMessages, bleService)
        {
            _dialogContext = dialogContext;
            // Each command body checks and clears CanNavigate before doing anything, so a second
            // tap while one is still running does nothing.
            CloseCommand = new Xamarin.Forms.Command(ExecuteCloseCommand);
            ChangeMaxTemp = new Xamarin.Forms.Command(ExecuteChangeMaxTemp);
            ChangeMaxDuration = new Xamarin.Forms.Command(ExecuteChangeMaxDuration);
            OpenInfoCommand = new Xamarin.Forms.Command(ExecuteOpenInfoCommand);
            ToggleRunbackCommand = new Xamarin.Forms.Command(ExecuteToggleRunbackCommand);
        }

        public ICommand CloseCommand { get; set; }
        public ICommand ChangeMaxTemp { get; set; }
        public ICommand ChangeMaxDuration { get; set; }
        public ICommand OpenInfoCommand { get; set; }
        public ICommand ToggleRunbackCommand { get; set; }

        public RunbackParameter RunbackParameter
        {
            get => _runbackParameter;
            set => SetProperty(ref _runbackParameter, value);
        }

        public RunbackSetpointParameter RunbackSetpointParameter
        {
            get => _runbackSetpointParameter;
            set => SetProperty(ref _runbackSetpointParameter, value);
        }

        public RunbackTimeParameter RunbackTimeParameter
        {
            get => _runbackTimeParameter;
            set => SetProperty(ref _runbackTimeParameter, value);
        }

        public ToolkitProfile SelectedToolkitProfile
        {
            get => _selectedToolkitProfile;
            set => SetProperty(ref _selectedToolkitProfile, value);
        }

        public string MaxBoostDuration
        {
            get => _maxBoostDuration;
            set => SetProperty(ref _maxBoostDuration, value);
        }

        public bool ShowRunback
        {
            get => _showRunback;
            set => SetProperty(ref _showRunback, value);
        }

        public bool ShowRunbackDuration
        {
            get => _showRunbackDuration;
            set => SetProperty(ref _showRunbackDuration, value);
        }

        public bool ShowRunbackTemperature
        {
            get => _showRunbackTemperature;
            set => SetProperty(ref _showRunbackTemperature, value);
        }

        public bool RunbackToggleValue
        {
            get => _runbackToggleValue;
            set => SetProperty(ref _runbackToggleValue, value);
        }

        public SetpointRangeParameter SetpointRangeParameter
        {
            get => _setpointRangeParameter;
            set => SetProperty(ref _setpointRangeParameter, value);
        }

        public bool IsDefaultProfile
        {
            get => _isDefaultProfile;
            set => SetProperty(ref _isDefaultProfile, value);
        }

        /// <summary>
        /// Storage-heater status comes from either the base class or the profile, and changes how
        /// the duration byte is encoded and decoded and whether the boost section is shown; it
        /// needs SelectedToolkitProfile to be set.
        /// </summary>
        private bool _isStorageHeater => IsStorageHeater() || SelectedToolkitProfile.IsStorageHeater();

        /// <summary>
        /// Reads the profile and flags passed by the previous page; any exception is logged rather
        /// than thrown, so a bad parameter leaves the page partly set up.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // SetupDisplay runs only when a profile was passed, because it dereferences
                // SelectedToolkitProfile.
                if (parameters.ContainsKey("selectedProfile"))
                {
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("selectedProfile");
                    SetupDisplay();
                }

                if (parameters.ContainsKey("isServerProfile")) _isServerProfile = parameters.GetValue<bool>("isServerProfile");
                if (parameters.ContainsKey("isDefaultProfile")) IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), typeof(BoostSettingsPageViewModel).ToString());
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                // A result from the temperature page arrives under "Value" with the mode flag;
                // only Boost mode is handled here. The double is rounded away from zero before the
                // cast, so 21.5 becomes 22 and 21.4 becomes 21.
                if (parameters.ContainsKey("Value") && parameters.ContainsKey("setTemperatureMode") &&
                    parameters.GetValue<eSetTemperatureModes>("setTemperatureMode") == eSetTemperatureModes.Boost)
                    await WriteRunbackTemperature((short)Math.Round(parameters.GetValue<double>("Value"), MidpointRounding.AwayFromZero));
                // Device profiles check the Bluetooth link each time the page reappears and
                // reconnect if needed; server profiles need no device.
                if (!_isServerProfile && _checkIfDeviceIsConnected) await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), typeof(BoostSettingsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Nothing to refresh on connection, so this completes at once with a finished task.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        public override async Task DeviceConnectionLost()
        {
            // A lost link is only worth repairing for a device profile; for a server profile the
            // loss is ignored.
            if (!_isServerProfile) await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect);
        }

        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            // When reconnection cannot be made, a device profile leaves this page using the
            // relative "../../" route, which goes back up two levels; a server profile stays.
            if (!_isServerProfile) await NavigationService.NavigateAsync("../../");
        }

        /// <summary>
        /// Each lookup takes the first parameter of that type in the profile, or null when the
        /// profile has none, and the flags below hide the parts whose parameter is missing.
        /// </summary>
        private void SetupDisplay()
        {
            RunbackParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RunbackParameter>().FirstOrDefault();
            RunbackTimeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RunbackTimeParameter>()
                .FirstOrDefault();
            RunbackSetpointParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<RunbackSetpointParameter>()
                .FirstOrDefault();
            SetpointRangeParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SetpointRangeParameter>()
                .FirstOrDefault();
            // The switch shows on only when the parameter exists and is active, so a missing
            // parameter reads as off.
            RunbackToggleValue = RunbackParameter?.IsActive == true;
            // Boost is hidden for storage heaters even when the parameter exists.
            ShowRunback = RunbackParameter != null && !_isStorageHeater;
            ShowRunbackDuration = RunbackTimeParameter != null;
            ShowRunbackTemperature = RunbackSetpointParameter != null;
            UpdateDisplay();
        }

        private async void ExecuteOpenInfoCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    await NavigationService.NavigateAsync("BoostInfoPage");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenInfoCommand), typeof(BoostSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Decodes the stored duration byte with the storage-heater flag and picks the matching
        /// label. For example, a byte that decodes to SixtyMins shows the one-hour text, and any
        /// other result leaves the previous label in place.
        /// </summary>
        private void UpdateDisplay()
        {
            if (RunbackParameter != null)
                switch (RunbackParameter.GetEnumForByte(RunbackParameter.Duration, _isStorageHeater))
                {
                    case ERunbackParamTime.ThirtyMins:
                        MaxBoostDuration = LanguageResources.ThirtyMins;
                        break;
                    case ERunbackParamTime.SixtyMins:
                        MaxBoostDuration = LanguageResources.OneHour;
                        break;
                    case ERunbackParamTime.OneTwentyMins:
                        MaxBoostDuration = LanguageResources.TwoHours;
                        break;
                    case ERunbackParamTime.TwoFortyMins:
                        MaxBoostDuration = LanguageResources.FourHours;
                        break;
                }
        }

        /// <summary>
        /// Builds a four-choice context dialog and opens it. The chosen item's action runs later,
        /// writes the duration, and then refreshes the label from RunbackParameter.
        /// </summary>
        private async void ExecuteChangeMaxDuration(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent(
                        $"User has pressed the change max duration button - opening options. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}",
                        nameof(ExecuteChangeMaxDuration), GetType().ToString());
                    var config = new ContextDialogConfig();
                    config.ShowLines = false;
                    // Each item maps one label to one ERunbackParamTime value, in the same order
                    // as the switch in UpdateDisplay.
                    var timeItems = new ObservableCollection<ContextDialogItem>
                    {
                        new ContextDialogItem
                        {
                            Text = LanguageResources.ThirtyMins,
                            Action = async () =>
                            {
                                // UpdateDisplay runs after the write whether or not it succeeded.
                                // A failed or skipped write leaves Duration unchanged, so the
                                // label then shows the old value.
                                await WriteRunbackDuration(ERunbackParamTime.ThirtyMins);
                                UpdateDisplay();
                            }
                        },
                        new ContextDialogItem
                        {
                            Text = LanguageResources.OneHour,
                            Action = async () =>
                            {
                                await WriteRunbackDuration(ERunbackParamTime.SixtyMins);
                                UpdateDisplay();
                            }
                        },
                        new ContextDialogItem
                        {
                            Text = LanguageResources.TwoHours,
                            Action = async () =>
                            {
                                await WriteRunbackDuration(ERunbackParamTime.OneTwentyMins);
                                UpdateDisplay();
                            }
                        },
                        new ContextDialogItem
                        {
                            Text = LanguageResources.FourHours,
                            Action = async () =>
                            {
                                await WriteRunbackDuration(ERunbackParamTime.TwoFortyMins);
                                UpdateDisplay();
                            }
                        }
                    };

                    config.ContextItems = timeItems;
                    var contextParam = new NavigationParameters {{"config", config}};
                    // The dialog page receives the config under "config" and is expected to run
                    // the chosen item's Action.
                    await NavigationService.NavigateAsync("CommonContextDialog", contextParam);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteChangeMaxDuration), typeof(BoostSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Opens the shared temperature page in Boost mode; the chosen value returns through
        /// OnNavigatedTo, which writes it.
        /// </summary>
        private async void ExecuteChangeMaxTemp(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The range 7 to 30 is passed as shorts and the current temperature as the
                    // start value. This needs RunbackSetpointParameter to exist; otherwise the
                    // exception is caught and logged and no page opens.
                    var param = new NavigationParameters
                    {
                        {"setTemperatureMode", eSetTemperatureModes.Boost},
                        {"min", (short) 7},
                        {"max", (short) 30},
                        {"value", RunbackSetpointParameter.Temperature},
                        {"checkForMinMax", true},
                        {"setpointRangeParameter", SetpointRangeParameter}
                    };
                    Logger.LogEvent(
                        $"User has pressed the change max temp button - opening options. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}",
                        nameof(ExecuteChangeMaxTemp), GetType().ToString());
                    await NavigationService.NavigateAsync("SetTemperaturePage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteChangeMaxTemp), typeof(BoostSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns the profile under "editedProfile". Its parameter objects were changed in place
        /// by the write methods, so the edits go back with it.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters {{"editedProfile", SelectedToolkitProfile}};
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), typeof(BoostSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Writes a new boost duration, skipping everything when another action holds CanNavigate
        /// or the profile has no RunbackParameter. Errors go to HandleError, and the flag is
        /// restored in finally.
        /// </summary>
        private async Task WriteRunbackDuration(ERunbackParamTime duration)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (RunbackParameter != null)
                    {
                        // The enum is encoded into the parameter's byte form, and the
                        // storage-heater flag selects which encoding is used.
                        var oneBytearray = RunbackParameter.GetBytesFromEnum(duration, _isStorageHeater);

                        // Server profiles just store the encoded value locally.
                        if (_isServerProfile)
                            RunbackParameter.Duration = oneBytearray;
                        else
                        {
                            // A loading mask is shown for the whole Bluetooth round trip and
                            // removed when the using block ends, even if an exception is thrown.
                            using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();
                                if (connectedDevice == null)
                                    throw new DeviceNotConnectedException(
                                        "No device is connected");

                                Logger.LogEvent(
                                    $"Calling appliance to write runback(boost) duration. Old Value: {RunbackParameter.Duration}. New Value: {duration}. Appliance Id: {connectedDevice?.ApplianceId}",
                                    "WriteRunbackDuration", "BoostSettingsPageViewModel");
                                // A new RunbackParameter is sent carrying the current IsActive,
                                // because active state and duration are written together as one
                                // parameter; the local object is not touched yet.
                                var writeresult = await _bleService.WriteBluetoothParameters(
                                    new List<BluetoothParameter>
                                    {
                                        new RunbackParameter
                                        {
                                            IsActive = RunbackParameter.IsActive,
                                            Duration = oneBytearray
                                        }
                                    });
                                // Any failed parameter turns into an exception listing the failed
                                // ids, e.g. "1 parameters failed to write.  ParamId:5", which
                                // skips the local update below.
                                if (writeresult.FailedParams.Count > 0)
                                {
                                    var details = string.Join(",",
                                        writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                    throw new CharacteristicFailedWriteException(
                                        $"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent(
                                    $"Write result returned ok - assume appliance updated. Runback(boost) duration: {duration}. Appliance Id: {connectedDevice?.ApplianceId}",
                                    "WriteRunbackDuration", "BoostSettingsPageViewModel");
                            }

                            // The local duration changes only after the device accepted the write,
                            // so on failure the profile keeps the old value.
                            RunbackParameter.Duration = oneBytearray;
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(WriteRunbackDuration), nameof(BoostSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Writes a new boost temperature in the same way as WriteRunbackDuration, but only when a
        /// current temperature exists and differs from the new one. For example, if the current
        /// value is 20, choosing 20 writes nothing.
        /// </summary>
        private async Task WriteRunbackTemperature(short temperature)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The null check on Temperature means a missing parameter or missing value
                    // skips the write.
                    if (RunbackSetpointParameter?.Temperature != null && RunbackSetpointParameter?.Temperature != temperature)
                    {
                        if (_isServerProfile)
                            RunbackSetpointParameter.Temperature = temperature;
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();
                                if (connectedDevice == null)
                                    throw new DeviceNotConnectedException(
                                        "No device is connected");

                                Logger.LogEvent(
                                    $"Calling appliance to write runback(boost) temperature. Old Value: {RunbackSetpointParameter.Temperature}. New Value: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}",
                                    "WriteRunbackTemperature", "BoostSettingsPageViewModel");
                                var writeresult = await _bleService.WriteBluetoothParameters(
                                    new List<BluetoothParameter>
                                    {
                                        new RunbackSetpointParameter
                                        {
                                            Temperature = temperature
                                        }
                                    });
                                if (writeresult.FailedParams.Count > 0)
                                {
                                    var details = string.Join(",",
                                        writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                    throw new CharacteristicFailedWriteException(
                                        $"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent(
                                    $"Write result returned ok - assume appliance updated. Runback(boost) temperature: {temperature}. Appliance Id: {connectedDevice?.ApplianceId}",
                                    "WriteRunbackTemperature", "BoostSettingsPageViewModel");
                            }

                            // Local temperature is updated only after a write with no failed
                            // parameters.
                            RunbackSetpointParameter.Temperature = temperature;
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(WriteRunbackTemperature), nameof(BoostSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Turns boost on or off from the switch. The event is logged before the CanNavigate check,
        /// so presses that get ignored are logged as well.
        /// </summary>
        private async void ExecuteToggleRunbackCommand(object obj)
        {
            Logger.LogEvent(
                $"User has pressed the setback toggle. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}",
                nameof(ExecuteToggleRunbackCommand), GetType().ToString());
            if (CanNavigate)
            {
                CanNavigate = false;
                // The command parameter is taken to be the switch's new bool state.
                var toggleState = (bool) obj;
                try
                {
                    // Nothing is written when the parameter is missing or already in the requested
                    // state.
                    if (RunbackParameter != null && RunbackParameter?.IsActive != toggleState)
                    {
                        if (_isServerProfile)
                        {
                            RunbackParameter.IsActive = toggleState;
                        }
                        else
                        {
                            using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black))
                            {
                                var connectedDevice = _bleService.GetConnectedDevice();
                                if (connectedDevice == null)
                                    throw new DeviceNotConnectedException(
                                        "No device is connected");

                                Logger.LogEvent(
                                    $"Calling appliance to write Runback(boost). Old Value: {!toggleState}. New Value: {toggleState}. Appliance Id: {connectedDevice?.ApplianceId}",
                                    nameof(ExecuteToggleRunbackCommand), GetType().ToString());
                                // The current Duration is sent with the new IsActive, so the
                                // device keeps its duration while the state changes.
                                var writeresult = await _bleService.WriteBluetoothParameters(
                                    new List<BluetoothParameter>
                                    {
                                        new RunbackParameter
                                        {
                                            IsActive = toggleState,
                                            Duration = RunbackParameter.Duration
                                        }
                                    });
                                if (writeresult.FailedParams.Count > 0)
                                {
                                    var details = string.Join(",",
                                        writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());
                                    throw new CharacteristicFailedWriteException(
                                        $"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                                }

                                Logger.LogEvent(
                                    $"Write result returned ok - assume appliance updated. Runback(boost): {toggleState}. Appliance Id: {connectedDevice?.ApplianceId}",
                                    nameof(ExecuteToggleRunbackCommand), GetType().ToString());
                            }

                            RunbackParameter.IsActive = toggleState;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // On any failure, the bound switch is flipped back to the opposite of the
                    // requested state so the UI matches the unchanged parameter.
                    RunbackToggleValue = !toggleState;
                    HandleError(ex, nameof(ExecuteToggleRunbackCommand), nameof(BoostSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }
    }
}
