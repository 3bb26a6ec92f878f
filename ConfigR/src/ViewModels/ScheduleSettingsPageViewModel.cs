using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using ConfigR.Common.Constants;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Common;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    /// <summary>
    /// Lists the home, away and user schedules of one profile. From here a schedule is opened for
    /// view or edit, or reset to its defaults, either in the profile object or on the connected
    /// appliance over BLE.
    /// </summary>
    public class ScheduleSettingsPageViewModel : BaseViewModelWithBLE
    {
        private readonly ContextMessages _dialogContext;
        private bool _isDefaultProfile;
        private bool _isServerProfile;

        private ScheduleAndSetTemperatureParameter _scheduleAndSetTemperatureParameter;
        private EHeatingModeParamTimerMode _selectedTimerMode;

        private ToolkitProfile _toolkitProfile;

        public ScheduleSettingsPageViewModel(INavigationService navigationService, ContextMessages dialogContext,
            BLEService bleService, DialogMessages dialogMessages) : base(navigationService, dialogMessages, bleService)
        {
            _dialogContext = dialogContext;

            BackCommand = new Command(ExecuteBackCommand);
            OpenDialogScheduleContextCommand = new Command(ExecuteOpenDialogScheduleContextCommand);
        }

        #region commands

        public ICommand BackCommand { get; set; }
        public ICommand OpenDialogScheduleContextCommand { get; set; }

        #endregion

        #region input properties

        public ScheduleAndSetTemperatureParameter ScheduleAndSetTemperatureParameter
        {
            get => _scheduleAndSetTemperatureParameter;
            set => SetProperty(ref _scheduleAndSetTemperatureParameter, value);
        }

        #endregion

        public bool IsDefaultProfile
        {
            get => _isDefaultProfile;
            set => SetProperty(ref _isDefaultProfile, value);
        }

        #region methods

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);
            try
            {
                // Keys that are absent leave the flags false, which means an appliance profile
                // that is not a default.
                if (parameters.ContainsKey("isServerProfile")) _isServerProfile = parameters.GetValue<bool>("isServerProfile");

                if (parameters.ContainsKey("isDefaultProfile")) IsDefaultProfile = parameters.GetValue<bool>("isDefaultProfile");

                if (parameters.ContainsKey("toolkitProfile"))
                {
                    _toolkitProfile = parameters.GetValue<ToolkitProfile>("toolkitProfile");

                    // This is null when the profile holds no schedule parameter of this type.
                    ScheduleAndSetTemperatureParameter = _toolkitProfile.ToolkitProfileParams
                        .OfType<ScheduleAndSetTemperatureParameter>()
                        .FirstOrDefault();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "Initialize", typeof(ScheduleSettingsPageViewModel).ToString());
            }
        }

        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                // The details page returns the edited profile under this key. Storing it here
                // means the back command passes those edits on.
                if (parameters.ContainsKey("editedProfile")) _toolkitProfile = parameters.GetValue<ToolkitProfile>("editedProfile");

                // Reconnect checks apply only when editing a live appliance, never for server
                // profiles.
                if (!_isServerProfile)
                    if (_checkIfDeviceIsConnected)
                        await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "OnNavigatedTo", typeof(ScheduleSettingsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Nothing needs reloading when a connection is made on this page.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        public override async Task DeviceConnectionLost()
        {
            // The base class raises this when the link drops. Server profiles ignore it because
            // they work offline.
            if (!_isServerProfile) await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect, false);
        }

        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            // When the link cannot be restored, this pops three levels. That leaves the schedule
            // pages, which depend on the appliance.
            if (!_isServerProfile)
                await NavigationService.NavigateAsync("../../../");
        }

        private async Task ResetSchedule()
        {
            // CanNavigate stops repeated taps from starting a second reset or navigation. The
            // finally block always releases it, even after an error.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Server profiles never touch BLE. Only the in-memory parameter is reset, and
                    // the change travels back to the previous page through editedProfile on back
                    // navigation.
                    if (_isServerProfile)
                    {
                        switch (_selectedTimerMode)
                        {
                            case EHeatingModeParamTimerMode.HomeAllDay:
                                ScheduleAndSetTemperatureParameter.HomeAllDayTimer.SetObjectFromBytes(Constants.DefaultHomeAllDay);
                                break;
                            case EHeatingModeParamTimerMode.OutAllDay:
                                ScheduleAndSetTemperatureParameter.OutAllDayTimer.SetObjectFromBytes(Constants.DefaultOutAllDay);
                                break;
                            case EHeatingModeParamTimerMode.UserTimer:
                                ScheduleAndSetTemperatureParameter.UserTimer.SetObjectFromBytes(Constants.DefaultUserTimer);
                                break;
                        }

                        await NavigateToSuccessPage();
                    }
                    else
                    {
                        // Disposing the loading overlay at the end of the using block hides it on
                        // success and on every thrown exception.
                        using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Gradient))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();

                            // This exception is caught below and turned into the same user-facing
                            // error as a failed write.
                            if (connectedDevice == null) throw new DeviceNotConnectedException("No device is connected");

                            Logger.LogEvent($"Calling appliance to reset {_selectedTimerMode} schedule. Appliance Id: {connectedDevice?.ApplianceId}", "ResetSchedule", "ScheduleSettingsPageViewModel");

                            TimerModeDetails timerModeDetails = null;
                            switch (_selectedTimerMode)
                            {
                                case EHeatingModeParamTimerMode.HomeAllDay:
                                    timerModeDetails = new TimerModeDetails(EHeatingModeParamTimerMode.HomeAllDay);
                                    timerModeDetails.SetObjectFromBytes(Constants.DefaultHomeAllDay);
                                    break;
                                case EHeatingModeParamTimerMode.OutAllDay:
                                    timerModeDetails = new TimerModeDetails(EHeatingModeParamTimerMode.OutAllDay);
                                    timerModeDetails.SetObjectFromBytes(Constants.DefaultOutAllDay);
                                    break;
                                case EHeatingModeParamTimerMode.UserTimer:
                                    timerModeDetails = new TimerModeDetails(EHeatingModeParamTimerMode.UserTimer);
                                    timerModeDetails.SetObjectFromBytes(Constants.DefaultUserTimer);
                                    break;
                            }

                            var writeresult = await _bleService.WriteTimerModeDetails(timerModeDetails);
                            // A reset counts as done only when the bytes the appliance returns
                            // equal the bytes sent. Any mismatch throws, so the catch below shows
                            // the CouldNotUpdateSchedule message and the local parameter stays
                            // unchanged.
                            if (ByteArrayHelper.AreArraysEqual(timerModeDetails?.GetBytesFromObject(), writeresult.GetBytesFromObject()))
                            {
                                Logger.LogEvent($"Write result returned ok - assume appliance updated. {_selectedTimerMode} schedule reset to default. Appliance Id: {connectedDevice?.ApplianceId}", "ResetSchedule", "ScheduleSettingsPageViewModel");
                                // The local parameter is replaced only after the appliance has
                                // confirmed the write. This keeps the profile in step with what
                                // the device holds.
                                switch (_selectedTimerMode)
                                {
                                    case EHeatingModeParamTimerMode.HomeAllDay:
                                        ScheduleAndSetTemperatureParameter.HomeAllDayTimer = timerModeDetails;
                                        break;
                                    case EHeatingModeParamTimerMode.OutAllDay:
                                        ScheduleAndSetTemperatureParameter.OutAllDayTimer = timerModeDetails;
                                        break;
                                    case EHeatingModeParamTimerMode.UserTimer:
                                        ScheduleAndSetTemperatureParameter.UserTimer = timerModeDetails;
                                        break;
                                }

                                await NavigateToSuccessPage();
                            }
                            else
                            {
                                throw new CharacteristicFailedWriteException($"{_selectedTimerMode} parameters failed to write.");
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, "ResetSchedule", "ScheduleDetailsPageViewModel", _dialogMessages.CouldNotUpdateSchedule);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async Task NavigateToSuccessPage()
        {
            // The subtitle stays empty if the mode matches none of the three cases.
            var scheduleName = string.Empty;

            switch (_selectedTimerMode)
            {
                case EHeatingModeParamTimerMode.HomeAllDay:
                    scheduleName = LanguageResources.HomeAllDay;
                    break;
                case EHeatingModeParamTimerMode.OutAllDay:
                    scheduleName = LanguageResources.OutAllDay;
                    break;
                case EHeatingModeParamTimerMode.UserTimer:
                    scheduleName = LanguageResources.UserTimer;
                    break;
            }

            var param = new NavigationParameters
            {
                {"pageTitle", LanguageResources.ScheduleReset},
                {"subtitle", scheduleName},
                {"body", LanguageResources.ScheduleHasBeenResetToDefault},
                {"buttonText", LanguageResources.OKUppercase}
            };

            await NavigationService.NavigateAsync("SuccessPage", param);
        }

        private async Task OpenScheduleDetails()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // The details page gets the whole context it needs to edit and later return
                    // editedProfile.
                    var param = new NavigationParameters
                    {
                        {"selectedTimerMode", _selectedTimerMode},
                        {"toolkitProfile", _toolkitProfile},
                        {"isServerProfile", _isServerProfile},
                        {"isDefaultProfile", IsDefaultProfile},
                        {"appliance", Appliance}
                    };

                    await NavigationService.NavigateAsync("ScheduleDetailsPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "OpenScheduleDetails", typeof(ScheduleSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var param = new NavigationParameters
                    {
                        {"editedProfile", _toolkitProfile},
                        {"refreshParams", !_isServerProfile}
                    };
                    await NavigationService.GoBackAsync(param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteBackCommand", typeof(ScheduleSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteOpenDialogScheduleContextCommand(object obj)
        {
            // The guard is released as soon as the context dialog has been pushed. Its item
            // actions run later and take the guard again themselves.
            if (CanNavigate)
                try
                {
                    CanNavigate = false;
                    // The view passes the row index as the parameter. 1 is out-all-day, 2 is
                    // home-all-day and 3 is user timer.
                    var commandIndex = Convert.ToInt32(obj);
                    switch (commandIndex)
                    {
                        case 2:
                            _selectedTimerMode = EHeatingModeParamTimerMode.HomeAllDay;
                            break;
                        case 1:
                            _selectedTimerMode = EHeatingModeParamTimerMode.OutAllDay;
                            break;
                        case 3:
                            _selectedTimerMode = EHeatingModeParamTimerMode.UserTimer;
                            break;
                        default:
                            // An unknown index is logged by the catch below, and no context dialog
                            // opens.
                            throw new Exception("Invalid timer mode");
                    }

                    var config = new ContextDialogConfig
                    {
                        ShowLines = false
                    };

                    var items = new ObservableCollection<ContextDialogItem>();
                    // Default profiles are read-only, so they offer only the view action, never
                    // edit or reset.
                    if (!IsDefaultProfile)
                    {
                        items.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.EditSchedule,
                            Action = async () =>
                            {
                                await OpenScheduleDetails();
                            },
                            Icon = "ic_edit"
                        });

                        items.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.ResetSchedule,
                            Action = async () =>
                            {
                                // The reset runs only from the YesReset button of this
                                // confirmation. NoCancel just closes the dialog.
                                var commonDialogConfig = new CommonDialogConfig(LanguageResources.ResetSchedule, LanguageResources.ResetScheduleConfirmation, "", nameof(ExecuteOpenDialogScheduleContextCommand));

                                var buttons = new List<DialogButton>();
                                buttons.Add(new DialogButton
                                {
                                    ButtonText = LanguageResources.NoCancel
                                });
                                buttons.Add(new DialogButton
                                {
                                    ButtonText = LanguageResources.YesReset,
                                    IsBold = true,
                                    TextColor = Color.FromHex("#0098D6"),
                                    ButtonAction = async () => { await ResetSchedule(); }
                                });

                                commonDialogConfig.Buttons = buttons;

                                var commonDialogParam = new NavigationParameters
                                {
                                    {
                                        "commonDialogConfig",
                                        commonDialogConfig
                                    }
                                };

                                await NavigationService.NavigateAsync("CommonDialog", commonDialogParam);
                            },
                            Icon = "ic_over"
                        });
                    }
                    else
                    {
                        items.Add(new ContextDialogItem
                        {
                            Text = LanguageResources.ViewSchedule,
                            Action = async () =>
                            {
                                await OpenScheduleDetails();
                            },
                            Icon = "ic_password"
                        });
                    }

                    config.ContextItems = items;

                    var param = new NavigationParameters
                    {
                        {
                            "config",
                            config
                        }
                    };

                    await NavigationService.NavigateAsync("CommonContextDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "ExecuteOpenDialogScheduleContextCommand", typeof(ScheduleSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
        }

        #endregion
    }
}
