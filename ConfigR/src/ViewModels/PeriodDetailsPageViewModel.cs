/*
 * Edits the charge-time periods of a toolkit profile and saves them either back to the previous
 * page (server profile) or over Bluetooth to the connected appliance. Navigation parameters drive
 * the page: "toolkitProfile" loads the profile's ChargeTimesParameter periods into Periods,
 * "addEditSchedulePeriodPopupResult" from the add/edit popup adds or changes a period, and
 * "message" from the unsaved-changes dialog either leaves or saves. Every edit marks unsaved
 * changes and calls LoadPeriods, which re-sorts the periods by start time, updates the count text
 * and turns off adding at four. CanNavigate guards commands against repeated taps and is restored
 * in finally blocks.
 */
using ConfigR.Common.Constants;
using ConfigR.Common.Util;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using ConfigR.Services;
using MobileControls.Common.Utils;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class PeriodDetailsPageViewModel : CommonScheduleDetailsPageViewModel
    {
        private const EDayOfWeek ReusableDay = EDayOfWeek.Monday;

        /// <summary>
        /// The first ChargeTimesParameter in the selected profile's parameters, or null when the
        /// profile has none.
        /// </summary>
        private ChargeTimesParameter _chargeTimesParameter;

        private string _errorFooter;

        private string _errorFooterDetail;

        private bool _isAddAvailable;

        private bool _isEditAvailable;

        /// <summary>
        /// Working list shown and edited by the page; it reaches ChargeTimesParameter only through
        /// SetTimerDetails.
        /// </summary>
        private ObservableCollection<Period> _periods;

        /// <summary>
        /// Both availability flags start true and are switched off in OnNavigatedTo for a
        /// controlled appliance; the footer starts with the could-not-load text, which
        /// UpdateTimerDisplay replaces with controlled-mode text when needed.
        /// </summary>
        public PeriodDetailsPageViewModel(INavigationService navigationService, ContextMessages dialogContext, BLEService bleService, DialogMessages dialogMessages) : base(navigationService, dialogMessages, bleService)
        {
            this.AddSchedulePeriodCommand = new Command(this.ExecuteAddSchedulePeriodCommand);
            this.IsEditAvailable = true;
            this.IsAddAvailable = true;
            this.ErrorFooter = LanguageResources.CouldNotLoadScheduleUppercase;
            this.ErrorFooterDetail = LanguageResources.CouldNotLoadScheduleDetail;
        }

        public ChargeTimesParameter ChargeTimesParameter
        {
            get => this._chargeTimesParameter;
            set => this.SetProperty(ref this._chargeTimesParameter, value);
        }

        public ObservableCollection<Period> Periods
        {
            get => this._periods;
            set => this.SetProperty(ref this._periods, value);
        }

        public bool IsEditAvailable
        {
            get => this._isEditAvailable;
            set => this.SetProperty(ref this._isEditAvailable, value);
        }

        public bool IsAddAvailable
        {
            get => this._isAddAvailable;
            set => this.SetProperty(ref this._isAddAvailable, value);
        }

        public string ErrorFooter
        {
            get => this._errorFooter;
            set => this.SetProperty(ref this._errorFooter, value);
        }

        public string ErrorFooterDetail
        {
            get => this._errorFooterDetail;
            set => this.SetProperty(ref this._errorFooterDetail, value);
        }

        /// <summary>
        /// Only picks up the profile and its charge-times parameter; Periods is filled later, in
        /// OnNavigatedTo. Exceptions are logged and not rethrown.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                if (parameters.ContainsKey("toolkitProfile"))
                {
                    _selectedToolkitProfile = parameters.GetValue<ToolkitProfile>("toolkitProfile");
                    ChargeTimesParameter = _selectedToolkitProfile.ToolkitProfileParams.OfType<ChargeTimesParameter>().FirstOrDefault();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "Initialize", typeof(ScheduleSettingsPageViewModel).ToString());
            }
        }

        /** used for passing data into a view when navigating to it **/
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);

                // In controlled mode the schedule is read-only, so both add and edit are turned
                // off.
                if (Appliance != null && Appliance.IsControlled)
                {
                    IsAddAvailable = false;
                    IsEditAvailable = false;
                }

                if (parameters.ContainsKey("message"))
                {
                    // Blocks other commands while the dialog result is handled; Button2 sets it
                    // back to true first because SaveSchedulePeriods does nothing while
                    // CanNavigate is false.
                    CanNavigate = false;

                    var message = parameters.GetValue<DialogMessage>("message");

                    if (message.Title == _dialogMessages.UnsavedChanges.Title)
                    {
                        switch (message.Result)
                        {
                            case "Button1":

                                // Discarding changes clears the connection-check flag so the
                                // reconnection check at the end of this method is skipped, then
                                // waits 100 ms before going back.
                                _checkIfDeviceIsConnected = false;
                                await Task.Delay(100);
                                await GoBack();

                                break;

                            case "Button2":

                                CanNavigate = true;
                                await SaveSchedulePeriods();

                                break;
                        }
                    }
                }

                if (parameters.ContainsKey("toolkitProfile"))
                {
                    _selectedToolkitProfile = parameters.GetValue<ToolkitProfile>("toolkitProfile");
                    ChargeTimesParameter = _selectedToolkitProfile.ToolkitProfileParams.OfType<ChargeTimesParameter>().FirstOrDefault();
                    // If the profile has no ChargeTimesParameter this line throws, and the outer
                    // catch logs it with no periods shown.
                    var periods = (List<Period>)ChargeTimesParameter.Periods.CloneFullObject();

                    UpdateTimerDisplay(periods);
                }

                // Add appends a new period with the chosen times; Edit changes the times of the
                // period that was sent to the popup.
                if (parameters.ContainsKey("addEditSchedulePeriodPopupResult"))
                {
                    var result = parameters.GetValue<AddEditSchedulePeriodPopupResult>("addEditSchedulePeriodPopupResult");

                    switch (result.SchedulePeriodTimePopupMode)
                    {
                        case SchedulePeriodTimePopupMode.Add:

                            InsertPeriodForSelectedDay(result.SelectedStartTime, result.SelectedEndTime);

                            break;

                        case SchedulePeriodTimePopupMode.Edit:

                            UpdateTimeForSelectedPeriod(result.SelectedStartTime, result.SelectedEndTime, result.SelectedPeriod);

                            break;
                    }
                }

                // Only profiles on a local device need a live connection, and only when leaving
                // has not been chosen above.
                if (!_isServerProfile && _checkIfDeviceIsConnected)
                {
                    await CheckIfDeviceStillConnectedAndReconnectIfNeeded();
                }
            }
            catch (Exception e)
            {
                Logger.LogException(e, "OnNavigatedTo", typeof(ScheduleDetailsPageViewModel).ToString());
            }
            finally
            {
                CanNavigate = true;
            }
        }

        /// <summary>
        /// Default profiles are never saved; the command then does nothing.
        /// </summary>
        public override async void ExecuteSaveCommand(object obj)
        {
            if (this.IsDefaultProfile == false)
            {
                await this.SaveSchedulePeriods();
            }
        }

        public override async void ExecuteChangeTimeCommand(object obj)
        {
            // Prevents click more than once
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var period = (Period)obj;
                    // The popup receives the edited period and, separately, every other period of
                    // the schedule, without the edited one.
                    List<Period> existingTimesInSchedule = this.Periods.Where(x => x != period).ToList();

                    var param = new NavigationParameters
                                    {
                                        { "selectedSchedulePeriod", period },
                                        {
                                            "schedulePeriodTimePopupMode",
                                            SchedulePeriodTimePopupMode.Edit
                                        },
                                        {
                                            "existingTimesInSchedule", existingTimesInSchedule
                                        }
                                    };

                    await this.NavigationService.NavigateAsync("AddEditScheduleChargePeriodPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteChangeTimeCommand), this.GetType().ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        public override async void ExecuteBackCommand(object obj)
        {
            // Prevents click more than once
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    await this.NavigationService.GoBackAsync();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteBackCommand), typeof(ScheduleSettingsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// A missing or non-Period argument makes Remove return false without change, but the page
        /// is still marked as having unsaved changes; LoadPeriods then recomputes count text and
        /// add availability.
        /// </summary>
        public override void ExecuteDeletePeriod(object obj)
        {
            if (CanNavigate)
            {
                var period = obj as Period;
                CanNavigate = false;

                try
                {
                    this.Periods.Remove(period);
                    _hasUnsavedChanges = true;

                    this.LoadPeriods();
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "DeletePeriod", typeof(ScheduleDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Copies the current Periods into the profile's parameter so the profile passed back as
        /// "editedProfile" holds them.
        /// </summary>
        public override void SetTimerDetails()
        {
            ChargeTimesParameter.Periods = this.Periods.ToList();
        }


        /// <summary>
        /// No work is needed on connect, so an already completed task is returned.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Server profiles have no device, so only local profiles try to reconnect over BLE.
        /// </summary>
        public override async Task DeviceConnectionLost()
        {
            if (!_isServerProfile)
            {
                await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect, false);
            }
        }

        /// <summary>
        /// Relative navigation "../../../" goes back three pages, leaving the schedule pages when
        /// the device cannot be reconnected.
        /// </summary>
        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            if (!_isServerProfile)
            {
                await NavigationService.NavigateAsync("../../../");
            }
        }

        /// <summary>
        /// For a server profile the periods are copied and the profile is returned to the previous
        /// page. Otherwise a loading overlay is shown, a connected device is required, the periods
        /// are written over BLE, and only after a fully successful write are they copied into the
        /// profile and the page closed. Any exception goes to HandleError with the could-not-update
        /// message and the page stays open.
        /// </summary>
        protected async Task SaveSchedulePeriods()
        {
            // Prevents click more than once
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    if (_isServerProfile)
                    {
                        SetTimerDetails();

                        var param = new NavigationParameters { { "editedProfile", this.SelectedToolkitProfile } };

                        await NavigationService.GoBackAsync(param);
                    }
                    else
                    {
                        using (_dialogs.Loading(LanguageResources.Saving, null, null, true, Acr.UserDialogs.MaskType.Black))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }

                            Logger.LogEvent("Calling appliance to write charge times schedule. New Value: " + BitConverter.ToString(this.ChargeTimesParameter.GetBytesFromObject()) + ". Appliance Id: " + connectedDevice?.ApplianceId, nameof(this.SaveSchedulePeriods), nameof(PeriodDetailsPageViewModel));

                            // A new ChargeTimesParameter is built from Periods for the write, so
                            // the profile's own parameter is unchanged if the write fails.
                            var writeresult = await _bleService.WriteBluetoothParameters(new List<BluetoothParameter> { new ChargeTimesParameter { Periods = this.Periods.ToList() } });

                            if (writeresult.FailedParams.Any())
                            {
                                // With failed keys 3 and 7 the message becomes "2 parameters
                                // failed to write.  ParamId:3,ParamId:7".
                                var details = String.Join(",", writeresult.FailedParams.Select(x => "ParamId:" + x.Key).ToList());

                                throw new CharacteristicFailedWriteException($"{writeresult.FailedParams.Count} parameters failed to write.  {details}");
                            }

                            Logger.LogEvent($@"Write result returned ok - assume appliance updated. Charge times schedule: {writeresult}. Appliance Id: {connectedDevice?.ApplianceId}", nameof(this.SaveSchedulePeriods), nameof(PeriodDetailsPageViewModel));
                            // Only reached after the write returned no failed parameters.
                            this.SetTimerDetails();

                            var param = new NavigationParameters { { "editedProfile", this.SelectedToolkitProfile } };

                            await NavigationService.GoBackAsync(param);
                        }
                    }
                }
                catch (Exception ex)
                {
                    HandleError(ex, nameof(SaveSchedulePeriods), nameof(ScheduleDetailsPageViewModel), _dialogMessages.CouldNotUpdateSchedule);
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The new period is appended with Temperature 0 and put into order by LoadPeriods; for
        /// example, with periods starting 08:00 and 18:00, a new 12:00 period ends up in the
        /// middle.
        /// </summary>
        private void InsertPeriodForSelectedDay(TimeSpan selectedStartTime, TimeSpan selectedEndTime)
        {
            var period = new Period { StartTime = selectedStartTime, EndTime = selectedEndTime, Temperature = 0 };
            _hasUnsavedChanges = true;

            this.Periods.Add(period);
            this.LoadPeriods();
        }

        /// <summary>
        /// The period object is changed in place; a null period is ignored and does not mark the
        /// page as changed.
        /// </summary>
        private void UpdateTimeForSelectedPeriod(TimeSpan selectedStartTime, TimeSpan selectedEndTime, Period selectedPeriod)
        {
            if (selectedPeriod != null)
            {
                selectedPeriod.StartTime = selectedStartTime;
                selectedPeriod.EndTime = selectedEndTime;
                _hasUnsavedChanges = true;

                this.LoadPeriods();
            }
        }

        /// <summary>
        /// Sorts the current periods by start time and replaces Periods with a new collection in
        /// that order, so the bound list shows the new order. Adding stays possible only below four
        /// periods, outside a default profile and when there is no appliance or it is not
        /// controlled. For example, three periods give AllowAddPeriod true and count text formatted
        /// with 3 and 4; a fourth period turns adding off.
        /// </summary>
        private void LoadPeriods(bool clearFirst = false)
        {
            if (clearFirst)
            {
                this.Periods = new ObservableCollection<Period>();
            }

            try
            {
                List<Period> periods = this.Periods.OrderBy(x => x.StartTime).ToList();

                if (periods.Count() < 4 && !this.IsDefaultProfile)
                {
                    // Reduces to: no appliance, or an appliance that is not in controlled mode.
                    this.AllowAddPeriod = (this.Appliance == null || (this.Appliance != null && this.Appliance.IsControlled == false));
                }
                else
                {
                    this.AllowAddPeriod = false;
                }

                this.PeriodCountText = String.Format(LanguageResources.XofYTimePeriod, periods.Count(), 4);
                this.Periods = new ObservableCollection<Period>(periods);
            }
            catch (Exception e)
            {
                Logger.LogException(e, "LoadPeriods", typeof(ScheduleDetailsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Unlike the edit command, the live Periods collection is passed to the popup rather than
        /// a filtered copy.
        /// </summary>
        private async void ExecuteAddSchedulePeriodCommand(object obj)
        {
            // Prevents click more than once
            if (CanNavigate)
            {
                CanNavigate = false;

                try
                {
                    var existingTimesInSchedule = this.Periods;
                    var param = new NavigationParameters
                    {
                        {
                            "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Add
                        },

                        {
                            "existingTimesInSchedule", existingTimesInSchedule
                        }
                    };

                    await this.NavigationService.NavigateAsync("AddEditScheduleChargePeriodPage", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteAddSchedulePeriodCommand), typeof(ScheduleDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// The display update runs on the main thread, so this try/catch only covers queuing it;
        /// exceptions thrown inside the lambda are not caught here.
        /// </summary>
        private void UpdateTimerDisplay(List<Period> periods)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                    {
                        // A null list sets the load-error state instead of showing periods.
                        if (periods != null)
                        {
                            TimerDetailsLoadError = false;
                            this.Periods = new ObservableCollection<Period>(periods);
                            this.LoadPeriods();
                        }
                        else
                        {
                            TimerDetailsLoadError = true;
                        }

                        // A controlled appliance always ends in the error state with the
                        // controlled-mode footer, even when periods were loaded above.
                        if (this.Appliance != null && this.Appliance.IsControlled)
                        {
                            TimerDetailsLoadError = true;
                            this.ErrorFooter = LanguageResources.ApplianceControlledMode;
                            this.ErrorFooterDetail = LanguageResources.ApplianceControlledModeDetail;
                        }
                    });
            }
            catch (Exception e)
            {
                Logger.LogException(e, "UpdateTimerDisplay", typeof(ScheduleDetailsPageViewModel).ToString());
            }
        }
    }
}
