/*
 * Lets the user change a toolkit profile's lock rules (boost temperature, boost duration, advance
 * button) and its PIN security from toggle switches. Initialize reads the profile and appliance
 * from navigation parameters, and SetupDisplay turns the profile's parameters into the toggle
 * states and visibility flags the page binds to. Each toggle command either edits the in-memory
 * parameter alone, for a server profile, or first writes the new value to the connected appliance
 * over Bluetooth and updates the model only once the write succeeds. Every command and the
 * navigation callbacks share the CanNavigate flag, so only one command runs at a time. Closing
 * hands the edited profile back to the previous page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class LockSettingsPageViewModel : BaseViewModelWithBLE
    {
        #region "Member Variables"

        /// <summary>
        /// First FunctionRuleParameter found in the profile's parameters, or null when the profile
        /// has none; the three lock toggles read from and write back to this object.
        /// </summary>
        private FunctionRuleParameter _functionRuleParameter;
        private bool _isDefaultProfile;
        /// <summary>
        /// When true, the three toggle commands and the security command change only the in-memory
        /// parameters and never touch Bluetooth, and the connection-loss callbacks do nothing.
        /// </summary>
        private bool _isServerProfile;

        /// <summary>
        /// Backing fields for the switch states; a failed command sets the field back to the
        /// opposite of the value the user picked.
        /// </summary>
        private bool _lockAdvanceButtonToggleValue;
        private bool _lockBoostDurationToggleValue;
        private bool _lockBoostTemperatureToggleValue;
        private bool _securityButtonToggleValue;
        private SecurityParameter _securityParameter;
        private ToolkitProfile _selectedToolkitProfile;
        private bool _showBoostAdvanceSettings;
        private bool _showEnabledSecurity;
        private bool _showSecurity;
        private ToolkitAppliance _toolkitAppliance;

        #endregion

        /// <summary>
        /// Each command is bound to its Execute method here, so the view can invoke them as soon as
        /// the view model exists.
        /// </summary>
        public LockSettingsPageViewModel(INavigationService navigationService, DialogMessages dialogMessages,
            BLEService bleService) : base(navigationService, dialogMessages, bleService)
        {
            CloseCommand = new Command(ExecuteCloseCommand);
            OpenTooltipCommand = new Command(ExecuteOpenTooltipCommand);
            ToggleLockBoostTemperatureCommand = new Command(ExecuteToggleLockBoostTemperatureCommand);
            ToggleLockBoostDurationCommand = new Command(ExecuteToggleLockBoostDurationCommand);
            ToggleLockAdvanceButtonCommand = new Command(ExecuteToggleLockAdvanceButtonCommand);
            ToggleSecurityButtonCommand = new Command(ExecuteToggleSecurityButtonCommand);
        }

        #region "Commands"

        /// <summary>
        /// Goes back to the previous page and passes the edited profile along.
        /// </summary>
        public ICommand CloseCommand { get; set; }
        /// <summary>
        /// Takes a string key ("2", "3" or "4") that picks which tooltip dialog to open.
        /// </summary>
        public ICommand OpenTooltipCommand { get; set; }

        /// <summary>
        /// The four toggle commands expect a boxed bool parameter holding the switch's new
        /// position.
        /// </summary>
        public ICommand ToggleLockBoostTemperatureCommand { get; set; }
        public ICommand ToggleLockBoostDurationCommand { get; set; }
        public ICommand ToggleLockAdvanceButtonCommand { get; set; }
        public ICommand ToggleSecurityButtonCommand { get; set; }

        #endregion


        #region "Properties"

        /// <summary>
        /// The profile being edited; toggle commands change its parameter objects in place, and
        /// this same instance is returned on close.
        /// </summary>
        public ToolkitProfile SelectedToolkitProfile
        {
            get => _selectedToolkitProfile;
            set => SetProperty(ref _selectedToolkitProfile, value);
        }

        /// <summary>
        /// The appliance's Claimed flag decides whether the security toggle is enabled.
        /// </summary>
        public ToolkitAppliance ToolkitAppliance
        {
            get => _toolkitAppliance;
            set => SetProperty(ref _toolkitAppliance, value);
        }

        /// <summary>
        /// True only when the profile holds a FunctionRuleParameter, so the boost and advance rows
        /// are hidden otherwise.
        /// </summary>
        public bool ShowBoostAdvanceSettings
        {
            get => _showBoostAdvanceSettings;
            set => SetProperty(ref _showBoostAdvanceSettings, value);
        }

        /// <summary>
        /// True only when the profile holds a SecurityParameter.
        /// </summary>
        public bool ShowSecurity
        {
            get => _showSecurity;
            set => SetProperty(ref _showSecurity, value);
        }

        /// <summary>
        /// Requires both a SecurityParameter and a claimed appliance.
        /// </summary>
        public bool ShowEnabledSecurity
        {
            get => _showEnabledSecurity;
            set => SetProperty(ref _showEnabledSecurity, value);
        }

        public FunctionRuleParameter FunctionRuleParameter
        {
            get => _functionRuleParameter;
            set => SetProperty(ref _functionRuleParameter, value);
        }

        public SecurityParameter SecurityParameter
        {
            get => _securityParameter;
            set => SetProperty(ref _securityParameter, value);
        }

        /// <summary>
        /// Starts from the parameter's BoostTemperatureAdjustable, or true when there is no
        /// function rule parameter.
        /// </summary>
        public bool LockBoostTemperatureToggleValue
        {
            get => _lockBoostTemperatureToggleValue;
            set => SetProperty(ref _lockBoostTemperatureToggleValue, value);
        }

        public bool LockBoostDurationToggleValue
        {
            get => _lockBoostDurationToggleValue;
            set => SetProperty(ref _lockBoostDurationToggleValue, value);
        }

        public bool LockAdvanceButtonToggleValue
        {
            get => _lockAdvanceButtonToggleValue;
            set => SetProperty(ref _lockAdvanceButtonToggleValue, value);
        }

        /// <summary>
        /// Starts from SecurityParameter.GetToggleStatus(), or false when there is no security
        /// parameter.
        /// </summary>
        public bool SecurityButtonToggleValue
        {
            get => _securityButtonToggleValue;
            set => SetProperty(ref _securityButtonToggleValue, value);
        }

        /// <summary>
        /// Read from the isDefaultProfile navigation parameter in Initialize; setting it raises
        /// change notification for bindings.
        /// </summary>
        public bool IsDefaultProfile
        {
            get => _isDefaultProfile;
            set => SetProperty(ref _isDefaultProfile, value);
        }
        #endregion


        #region BaseViewModel Overrides

        /// <summary>
        /// Each parameter is optional and is read only if its key is present; any exception, such
        /// as a missing appliance while a security parameter exists, is logged and leaves the page
        /// partly set up.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // The appliance must be read before the profile, because SetupDisplay reads
                // ToolkitAppliance.Claimed when the profile has a security parameter.
                if (parameters.ContainsKey("toolkitAppliance"))
                    ToolkitAppliance = parameters.GetValue<ToolkitAppliance>("toolkitAppliance");

                // SetupDisplay runs only when a profile arrives; without one every toggle and
                // visibility flag keeps its default false.
                if (parameters.ContainsKey("selectedProfile"))
                {
                    SelectedToolkitProfile = parameters.GetValue<ToolkitProfile>("selectedProfile");

                    SetupDisplay();
                }

                // Read after SetupDisplay; the display setup does not depend on it, but every
                // later command and callback does.
                if (parameters.ContainsKey("isServerProfile")) _isServerProfile = parameters.GetValue<bool>("isServerProfile");

                if (parameters.ContainsKey("isDefaultProfile")) IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");
                
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(Initialize), GetType().ToString());
            }
        }

        /// <summary>
        /// async void, so failures can't reach the caller; the try/catch logs them instead.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                // Server profiles are edited without an appliance, so the connection check is
                // skipped for them; otherwise it runs only while the base class's
                // _checkIfDeviceIsConnected flag is set.
                if (!_isServerProfile)
                    if (_checkIfDeviceIsConnected)
                        await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), GetType().ToString());
            }
        }

        /// <summary>
        /// Nothing to refresh on connect; returns an already completed task.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// After an unexpected disconnect, a Bluetooth profile tries to reconnect in Reconnect
        /// mode; a server profile ignores the event.
        /// </summary>
        public override async Task DeviceConnectionLost()
        {
            if (!_isServerProfile)
                await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect);
        }

        /// <summary>
        /// The relative path "../../" tells Prism to pop two pages, leaving this page and the one
        /// below it when the connection can't be restored.
        /// </summary>
        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            if (!_isServerProfile)
                await NavigationService.NavigateAsync("../../");
        }

        #endregion


        #region "Private Methods"

        /// <summary>
        /// Needs SelectedToolkitProfile set; ToolkitAppliance is needed only when the profile holds
        /// a SecurityParameter. If a profile holds several parameters of one type, only the first
        /// is used.
        /// </summary>
        private void SetupDisplay()
        {
            FunctionRuleParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<FunctionRuleParameter>()
                .FirstOrDefault();

            SecurityParameter = SelectedToolkitProfile.ToolkitProfileParams.OfType<SecurityParameter>()
                .FirstOrDefault();

            // With no function rule parameter the three lock toggles default to true, but their
            // rows stay hidden because ShowBoostAdvanceSettings is then false.
            LockBoostTemperatureToggleValue = FunctionRuleParameter?.BoostTemperatureAdjustable ?? true;

            LockBoostDurationToggleValue = FunctionRuleParameter?.BoostDurationAdjustable ?? true;

            LockAdvanceButtonToggleValue = FunctionRuleParameter?.AdvanceAdjustable ?? true;
            
            ShowBoostAdvanceSettings = FunctionRuleParameter is not null;

            // GetToggleStatus works out the switch state from the parameter; without a parameter
            // the switch is off.
            SecurityButtonToggleValue = SecurityParameter?.GetToggleStatus() ?? false;

            ShowSecurity = SecurityParameter is not null;

            // The && stops evaluation before ToolkitAppliance is touched when there is no security
            // parameter.
            ShowEnabledSecurity = ShowSecurity && ToolkitAppliance.Claimed;
        }
        #endregion


        #region "Command Methods"

        /// <summary>
        /// Clearing CanNavigate blocks a second tap from opening another dialog until the
        /// navigation finishes; the finally block turns it back on even after an error.
        /// </summary>
        private async void ExecuteOpenTooltipCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    // Any other key matches no case and does nothing; a null parameter throws here
                    // and is logged by the catch.
                    switch (obj.ToString())
                    {
                        // Each case builds a CommonDialog config with the same shape: a title, one
                        // or two left-aligned paragraphs, and a single bold OK button, then
                        // navigates to the dialog page with it.
                        case "2":
                            {

                            MultiParagraphContent lockBoostTempTooltipContent =
                            CommonDialogContentTypes.GetMultiParagrah();
                            lockBoostTempTooltipContent.TextCollection.Add(new Paragraph { Text = LanguageResources.LockBoostTemperatureDesc, TextAlignment = TextAlignment.Start });
                            CommonDialogConfig lockboostTemptooltipConfig =
                                new CommonDialogConfig(lockBoostTempTooltipContent, "ExecuteOpenTooltipCommand");
                            lockboostTemptooltipConfig.TitleText = LanguageResources.LockBoostTemperature;
                            // The OK button list is assigned to the config before navigation, so
                            // the dialog page receives it already filled in.
                            var lockboostTempButtons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                            lockboostTempButtons.Add(
                                new MobileControls.Model.ControlModels.DialogButton
                                {
                                    ButtonText = LanguageResources.OKUppercase,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6")
                                });
                                lockboostTemptooltipConfig.Buttons = lockboostTempButtons;
                            // The dialog page reads its whole setup from the commonDialogConfig
                            // key.
                            INavigationParameters commonDialogParam = new NavigationParameters
                            {
                                { "commonDialogConfig", lockboostTemptooltipConfig }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                            }
                            
                            break;

                        case "3":
                            {

                            MultiParagraphContent lockBoostTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            lockBoostTooltipContent.TextCollection.Add(new Paragraph { Text = LanguageResources.LockBoostDurationDesc, TextAlignment = TextAlignment.Start });
                            CommonDialogConfig lockboosttooltipConfig =
                                new CommonDialogConfig(lockBoostTooltipContent, "ExecuteOpenTooltipCommand");
                            lockboosttooltipConfig.TitleText = LanguageResources.LockBoostDuration;
                            var lockboostButtons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                            lockboostButtons.Add(
                                new MobileControls.Model.ControlModels.DialogButton
                                {
                                    ButtonText = LanguageResources.OKUppercase,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6")
                                });
                                lockboosttooltipConfig.Buttons = lockboostButtons;
                            INavigationParameters commonDialogParam = new NavigationParameters
                            {
                                { "commonDialogConfig", lockboosttooltipConfig }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                            }
                            
                            break;

                        case "4":
                            {

                            MultiParagraphContent lockTooltipContent = CommonDialogContentTypes.GetMultiParagrah();
                            lockTooltipContent.TextCollection.Add(new Paragraph { Text = LanguageResources.LockAdvanceButtonDesc, TextAlignment = TextAlignment.Start });
                            // This paragraph carries a link whose command navigates to
                            // AdvanceInfoPage when it is tapped in the dialog; that runs later,
                            // outside the CanNavigate guard of this method.
                            lockTooltipContent.TextCollection.Add(new Paragraph { Text = LanguageResources.LearnMore,TextAlignment = TextAlignment.Start,Link= "AdvanceInfoPage", OpenLinkCommand= new Command(async () => 
                            {
                                await NavigationService.NavigateAsync("AdvanceInfoPage");
                                
                            }) }) ;
                            CommonDialogConfig locktooltipConfig =
                                new CommonDialogConfig(lockTooltipContent, "ExecuteOpenTooltipCommand");
                            locktooltipConfig.TitleText = LanguageResources.AdvanceRule;
                            var lockButtons = new System.Collections.Generic.List<MobileControls.Model.ControlModels.DialogButton>();
                            lockButtons.Add(
                                new MobileControls.Model.ControlModels.DialogButton
                                {
                                    ButtonText = LanguageResources.OKUppercase,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6")
                                });
                                locktooltipConfig.Buttons = lockButtons;
                            INavigationParameters commonDialogParam = new NavigationParameters
                            {
                                { "commonDialogConfig", locktooltipConfig }
                            };

                            await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                            }
                            
                            break;
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteOpenTooltipCommand), GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Returns the same SelectedToolkitProfile instance, with any changes the toggles made,
        /// under the editedProfile key so the previous page can pick them up.
        /// </summary>
        private async void ExecuteCloseCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var param = new NavigationParameters { { "editedProfile", SelectedToolkitProfile } };

                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteCloseCommand), GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Write, then commit: the local model changes only after the appliance confirms the write,
        /// and on any failure the switch flips back. The next two methods follow the same steps for
        /// the other two flags.
        /// </summary>
        private async void ExecuteToggleLockBoostTemperatureCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the lock boost temperature toggle. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}");
            if (CanNavigate)
            {
                CanNavigate = false;

                // The switch's new position; it drives both the value to write and the rollback in
                // the catch block.
                bool newValue = (bool)obj;

                // The write happens only when a function rule parameter exists and the flag really
                // differs from the stored value; if the bound switch already equals the model,
                // nothing is sent.
                try
                {
                    //if anythings changed then send the FunctionRule parameter
                    if (FunctionRuleParameter != null && FunctionRuleParameter?.BoostTemperatureAdjustable != newValue)
                    {
                        // A server profile keeps the change in memory only; returning inside the
                        // try still runs the finally block, so CanNavigate is restored.
                        if (_isServerProfile)
                        {
                            FunctionRuleParameter.BoostTemperatureAdjustable = newValue;

                            return;
                        }

                        // Disposing the loading dialog hides it, and the using block makes sure
                        // this happens even when the write throws.
                        using (var dlg = _dialogs.Loading(LanguageResources.Saving))
                        {
                            // If no device is connected, the exception goes to the catch block,
                            // which reverts the switch and reports the error.
                            var dev = _bleService.GetConnectedDevice();

                            if (dev == null)
                                throw new DeviceNotConnectedException("No device is connected");

                            // Old value is logged as !newValue, which is correct because the guard
                            // above has already ensured the stored flag differs; e.g. switching on
                            // logs Old False, New True.
                            Logger.LogEvent($"Calling appliance to write function rule - Boost temperature adjustable. Old Value: {!newValue}. New Value: {newValue}. Appliance Id: {dev?.ApplianceId}");

                            // The function rule goes out as one parameter holding all three flags,
                            // so the two unchanged flags are copied from the current model to
                            // avoid resetting them on the appliance.
                            var writeResult = await _bleService.WriteBluetoothParameters(new System.Collections.Generic.List<BluetoothParameter>()
                            {
                                new FunctionRuleParameter{ BoostTemperatureAdjustable = newValue,
                                    BoostDurationAdjustable =  FunctionRuleParameter.BoostDurationAdjustable,
                                    AdvanceAdjustable = FunctionRuleParameter.AdvanceAdjustable}
                            });

                            // Any failed parameter id fails the whole toggle; e.g. two failures
                            // with keys 5 and 7 produce "2 parameters failed to write.
                            // ParamId:5,ParamId:7".
                            if (writeResult.FailedParams.Count > 0)
                            {
                                var failedParamIdsString = string.Join(",",writeResult.FailedParams.Select(x => $"ParamId:{x.Key}").ToList());

                                throw new CharacteristicFailedWriteException($"{writeResult.FailedParams.Count} parameters failed to write.  {failedParamIdsString}");
                            }
                            else
                            {
                                Logger.LogEvent($"Write result returned ok - assume appliance updated. FunctionRule(BoostTemperatureAdjustable): {newValue}. Appliance Id: {dev?.ApplianceId}");
                            }
                        }

                        // The model is updated only here, after a successful write, so a failed
                        // write leaves the stored flag at its old value.
                        FunctionRuleParameter.BoostTemperatureAdjustable = newValue;
                    }
                }
                catch (Exception ex)
                {
                    // Puts the switch back to where it was before the tap, matching the unchanged
                    // model.
                    LockBoostTemperatureToggleValue = !newValue;

                    HandleError(ex, nameof(ExecuteToggleLockBoostTemperatureCommand), nameof(LockSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same write-then-commit flow as the boost temperature toggle, applied to
        /// BoostDurationAdjustable.
        /// </summary>
        private async void ExecuteToggleLockBoostDurationCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the lock boost duration toggle. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}");
            if (CanNavigate)
            {
                CanNavigate = false;

                bool newValue = (bool)obj;

                try
                {
                    //if anythings changed then send the FunctionRule parameter
                    if (FunctionRuleParameter != null && FunctionRuleParameter?.BoostDurationAdjustable != newValue)
                    {
                        if (_isServerProfile)
                        {
                            FunctionRuleParameter.BoostDurationAdjustable = newValue;

                            return;
                        }

                        using (var dlg = _dialogs.Loading(LanguageResources.Saving))
                        {
                            var dev = _bleService.GetConnectedDevice();

                            if (dev == null)
                                throw new DeviceNotConnectedException("No device is connected");


                            Logger.LogEvent($"Calling appliance to write function rule - Boost duration adjustable. Old Value: {!newValue}. New Value: {newValue}. Appliance Id: {dev?.ApplianceId}");


                            // BoostDurationAdjustable carries the new value; the other two flags
                            // are copied from the model.
                            var writeResult = await _bleService.WriteBluetoothParameters(new System.Collections.Generic.List<BluetoothParameter>()
                            {
                                new FunctionRuleParameter{ BoostTemperatureAdjustable = FunctionRuleParameter.BoostTemperatureAdjustable,
                                    BoostDurationAdjustable =  newValue,
                                    AdvanceAdjustable = FunctionRuleParameter.AdvanceAdjustable}
                            });

                            if (writeResult.FailedParams.Count > 0)
                            {
                                var failedParamIdsString = string.Join(",",writeResult.FailedParams.Select(x => $"ParamId:{x.Key}").ToList());

                                throw new CharacteristicFailedWriteException($"{writeResult.FailedParams.Count} parameters failed to write.  {failedParamIdsString}");
                            }
                            else
                            {
                                Logger.LogEvent($"Write result returned ok - assume appliance updated. FunctionRule(BoostDurationAdjustable): {newValue}. Appliance Id: {dev?.ApplianceId}");
                            }
                        }

                        // The model is committed only after the write succeeds.
                        FunctionRuleParameter.BoostDurationAdjustable = newValue;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the switch goes back to its previous position.
                    LockBoostDurationToggleValue = !newValue;

                    HandleError(ex, nameof(ExecuteToggleLockBoostDurationCommand), nameof(LockSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Same write-then-commit flow as the boost temperature toggle, applied to
        /// AdvanceAdjustable.
        /// </summary>
        private async void ExecuteToggleLockAdvanceButtonCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the lock advance button toggle. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}");
            if (CanNavigate)
            {
                CanNavigate = false;

                bool newValue = (bool)obj;

                try
                {
                    //if anythings changed then send the FunctionRule parameter
                    if (FunctionRuleParameter != null && FunctionRuleParameter?.AdvanceAdjustable != newValue)
                    {
                        if (_isServerProfile)
                        {
                            FunctionRuleParameter.AdvanceAdjustable = newValue;

                            return;
                        }

                        using (var dlg = _dialogs.Loading(LanguageResources.Saving))
                        {
                            var dev = _bleService.GetConnectedDevice();

                            if (dev == null)
                                throw new DeviceNotConnectedException("No device is connected");

                            Logger.LogEvent($"Calling appliance to write function rule - Advance adjustable. Old Value: {!newValue}. New Value: {newValue}. Appliance Id: {dev?.ApplianceId}");

                            // AdvanceAdjustable carries the new value; the two boost flags are
                            // copied from the model.
                            var writeResult = await _bleService.WriteBluetoothParameters(new System.Collections.Generic.List<BluetoothParameter>()
                            {
                                new FunctionRuleParameter{ BoostTemperatureAdjustable = FunctionRuleParameter.BoostTemperatureAdjustable,
                                    BoostDurationAdjustable =  FunctionRuleParameter.BoostDurationAdjustable,
                                    AdvanceAdjustable = newValue}
                            });

                            if (writeResult.FailedParams.Count > 0)
                            {
                                var failedParamIdsString = string.Join(",",writeResult.FailedParams.Select(x => $"ParamId:{x.Key}").ToList());

                                throw new CharacteristicFailedWriteException($"{writeResult.FailedParams.Count} parameters failed to write.  {failedParamIdsString}");
                            }
                            else
                            {
                                Logger.LogEvent($"Write result returned ok - assume appliance updated. FunctionRule(AdvanceAdjustable): {newValue}. Appliance Id: {dev?.ApplianceId}");
                            }
                        }

                        FunctionRuleParameter.AdvanceAdjustable = newValue;
                    }
                }
                catch (Exception ex)
                {
                    // On failure the switch goes back to its previous position.
                    LockAdvanceButtonToggleValue = !newValue;

                    HandleError(ex, nameof(ExecuteToggleLockAdvanceButtonCommand), nameof(LockSettingsPageViewModel));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Unlike the function rule toggles, this one calls EnableSecurity rather than writing a
        /// parameter list, and on success it cycles the Bluetooth connection so the appliance
        /// applies the new status.
        /// </summary>
        private async void ExecuteToggleSecurityButtonCommand(object obj)
        {
            Logger.LogEvent($"User has pressed the security button toggle. Appliance ID (if applicable) {Appliance?.ApplianceId}.  Is Server profile: {_isServerProfile}");

            if (CanNavigate)
            {
                CanNavigate = false;

                bool newValue = (bool)obj;

                ESecurityStatus newStatus = newValue ? ESecurityStatus.PinLocked : ESecurityStatus.NoSecurity;

                try
                {
                    // Does nothing when there is no security parameter or when the status already
                    // matches the switch.
                    if (SecurityParameter != null && SecurityParameter?.Status != newStatus)
                    {
                        // For a server profile only the in-memory status changes; the finally
                        // block still restores CanNavigate.
                        if (_isServerProfile)
                        {
                            SecurityParameter.Status = newStatus;

                            return;
                        }

                        using (var dlg = _dialogs.Loading(LanguageResources.Saving))
                        {
                            var dev = _bleService.GetConnectedDevice();

                            if (dev == null)
                                throw new DeviceNotConnectedException("No device is connected");

                            // Logs the stored status before it is overwritten, unlike the function
                            // rule toggles, which derive the old value from newValue.
                            Logger.LogEvent($"Calling appliance to write security status. Old Value: {SecurityParameter.Status}. New Value: {newStatus}. Appliance Id: {dev?.ApplianceId}");

                            // Returns a bool success flag instead of a per-parameter result, and
                            // uses the base class's Appliance rather than the device just fetched.
                            bool writeResult = await _bleService.EnableSecurity(newValue, Appliance);

                            // On success the model and switch are set first, so the disconnect
                            // below is followed by a reconnect that sees the new status.
                            if (writeResult)
                            {
                                SecurityParameter.Status = newStatus;

                                SecurityButtonToggleValue = newValue;

                                //appliance wants you to disconnect here     
                                Logger.LogEvent($"Calling appliance to disconnect to refresh security status. Appliance Id: {dev?.ApplianceId}");

                                // The disconnect, the wait and the reconnect all run inside the
                                // using block, so the Saving dialog stays on screen for the whole
                                // cycle.
                                await _bleService.DisconnectFromDevice();

                                // Waits a fixed 12 seconds (12000 ms) before checking the
                                // connection again.
                                await Task.Delay(12000);

                                // Reconnects if the device is still gone after the wait; an
                                // exception from here goes to the catch block like a failed write.
                                await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
                            }
                            else
                            {
                                // A false result is turned into an exception so the catch block
                                // reverts the switch and reports it.
                                throw new CharacteristicFailedWriteException("Security parameter failed to write");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    var isSecurityDisabled = newStatus == ESecurityStatus.NoSecurity;

                    //User is unlocking but may have entered the wrong pin in security dialog
                    SecurityButtonToggleValue = isSecurityDisabled;

                    HandleError(ex, nameof(ExecuteToggleSecurityButtonCommand), nameof(LockSettingsPageViewModel));
                }
                finally
                {
                    // Always runs, including after the server-profile return and after the
                    // reconnect cycle, so the page accepts commands again.
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
