/*
 * Lets the user edit the weekly schedule of one heating timer mode (home all day, out all day or
 * user timer) from a toolkit profile. Initialize picks the mode and takes a deep clone of that
 * mode's timer details, so edits never touch the profile until a save succeeds. Periods shows only
 * the selected day, and each edit rebuilds it from the working copy. Add, edit and copy go through
 * popup pages, whose results come back through OnNavigatedTo. Saving either hands the profile
 * straight back (server profile) or first writes the timer over Bluetooth and checks that the
 * device echoed the same bytes.
 */
using ConfigR.Common.Constants;
using ConfigR.Model.BluetoothParameters;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Prism.Navigation;
using ConfigR.Common.Util;
using Prism.Services;
using Acr.UserDialogs;
using ConfigR.Resx;
using ConfigR.Common;
using ConfigR.Services;
using System.Reactive.Linq;
using ConfigR.Views;
using MobileControls.Models;
using MobileControls.Common.Utils;
using ConfigR.Model;
using MobileControls.Model.ControlModels;

namespace ConfigR.ViewModels
{
    public class ScheduleDetailsPageViewModel : CommonScheduleDetailsPageViewModel
    {
        /// <summary>
        /// Sorted view of the selected day's periods, rebuilt on every load; it holds the same
        /// Period instances that live in TimerModeDetails, so an element taken from it can be found
        /// in the day data by reference.
        /// </summary>
        private ObservableCollection<Period> _periods;
        private ScheduleAndSetTemperatureParameter _scheduleAndSetTemperatureParameter;
        private EDayOfWeek _selectedDay;
        private Period _selectedPeriod;
        private ConfigR.Model.BluetoothParameters.SetpointRangeParameter _setpointRangeParameter;
        /// <summary>
        /// Working copy of the timer being edited, cloned from the profile in Initialize; every
        /// add, edit, delete and copy changes this object, and SetTimerDetails puts it back into
        /// the profile.
        /// </summary>
        private TimerModeDetails _timerModeDetails;
        private string _title;
        /// <summary>
        /// Starts empty and is replaced by a deep clone of the day data in UpdateTimerDisplay;
        /// until then ResetScheduleToOriginal would find no matching day and throw.
        /// </summary>
        private List<DayData> _originalDayData = new List<DayData>();

        public ScheduleDetailsPageViewModel(INavigationService navigationService, DialogMessages dialogMessages, BLEService bleService) : base(navigationService, dialogMessages, bleService)
        {
            DaySelectedCommand = new Command(ExecuteDaySelectedCommand);
            AddSchedulePeriodCommand = new Command(ExecuteAddSchedulePeriodCommand);
            CopyDayCommand = new Command(ExecuteCopyDayCommand);
            // Shifts .NET's Sunday-first numbering to Monday-first: Monday (1) gives (1+6)%7 = 0,
            // Wednesday (3) gives 2, Sunday (0) gives 6. Initialize may override this with the
            // "currentDay" parameter.
            SelectedDay = (EDayOfWeek)(byte)(((int)DateTime.Now.DayOfWeek + 6) % 7);
        }



        public ICommand DaySelectedCommand { get; set; }
        public ICommand CopyDayCommand { get; set; }

        public ScheduleAndSetTemperatureParameter ScheduleAndSetTemperatureParameter
        {
            get => _scheduleAndSetTemperatureParameter;
            set => SetProperty(ref _scheduleAndSetTemperatureParameter, value);
        }

        public SetpointRangeParameter SetpointRangeParameter
        {
            get => _setpointRangeParameter;
            set => SetProperty(ref _setpointRangeParameter, value);
        }

        /// <summary>
        /// Deep-cloned snapshot of all days as first loaded; ResetScheduleToOriginal restores a day
        /// from it.
        /// </summary>
        public List<DayData> OriginalDayData
        {
            get => _originalDayData;
            set => SetProperty(ref _originalDayData, value);
        }

        public Period SelectedPeriod
        {
            get => _selectedPeriod;
            set => SetProperty(ref _selectedPeriod, value);
        }

        public ObservableCollection<Period> Periods
        {
            get => _periods;
            set => SetProperty(ref _periods, value);
        }

        public EDayOfWeek SelectedDay
        {
            get => _selectedDay;
            set => SetProperty(ref _selectedDay, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public TimerModeDetails TimerModeDetails
        {
            get => _timerModeDetails;
            set => SetProperty(ref _timerModeDetails, value);
        }

        /// <summary>
        /// Reads the navigation parameters in a fixed order: the timer mode first, then the
        /// profile, then the starting day. Any exception, such as a profile with no
        /// ScheduleAndSetTemperatureParameter, is logged and leaves the page without timer details.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            try
            {
                base.Initialize(parameters);
                if (parameters.ContainsKey("selectedTimerMode"))
                {
                    _timerMode = parameters.GetValue<EHeatingModeParamTimerMode>("selectedTimerMode");
                    switch (_timerMode)
                    {
                        case EHeatingModeParamTimerMode.HomeAllDay:
                            Title = LanguageResources.HomeAllDay;
                            break;
                        case EHeatingModeParamTimerMode.OutAllDay:
                            Title = LanguageResources.OutAllDay;
                            break;
                        case EHeatingModeParamTimerMode.UserTimer:
                            Title = LanguageResources.UserTimer;
                            break;
                    }
                }
                // This block relies on _timerMode having been set above; if "selectedTimerMode"
                // was not passed, the switch uses whatever value _timerMode already holds and may
                // load nothing.
                if (parameters.ContainsKey("toolkitProfile"))
                {
                    _selectedToolkitProfile = parameters.GetValue<ToolkitProfile>("toolkitProfile");
                    ScheduleAndSetTemperatureParameter = _selectedToolkitProfile.ToolkitProfileParams
                       .OfType<ScheduleAndSetTemperatureParameter>().FirstOrDefault();
                    SetpointRangeParameter = _selectedToolkitProfile.ToolkitProfileParams
                        .OfType<SetpointRangeParameter>().FirstOrDefault();
                    // CloneFullObject gives a deep copy, so edits made on this page stay off the
                    // profile's own timer until SetTimerDetails assigns the edited copy back.
                    switch (_timerMode)
                    {
                        case EHeatingModeParamTimerMode.HomeAllDay:
                            UpdateTimerDisplay(((TimerModeDetails)ScheduleAndSetTemperatureParameter.HomeAllDayTimer.CloneFullObject()));
                            break;
                        case EHeatingModeParamTimerMode.OutAllDay:
                            UpdateTimerDisplay(((TimerModeDetails)ScheduleAndSetTemperatureParameter.OutAllDayTimer.CloneFullObject()));
                            break;
                        case EHeatingModeParamTimerMode.UserTimer:
                            UpdateTimerDisplay(((TimerModeDetails)ScheduleAndSetTemperatureParameter.UserTimer.CloneFullObject()));
                            break;
                    }
                }
                // Although it comes after the timer is loaded, this still decides the day shown
                // first, because UpdateTimerDisplay posts its LoadPeriodsForSelectedDay call to
                // the main thread to run later.
                if (parameters.ContainsKey("currentDay"))
                {
                    SelectedDay = parameters.GetValue<EDayOfWeek>("currentDay");
                }

            }
            catch (Exception e)
            {
                Logger.LogException(e, "Initialize", typeof(ScheduleDetailsPageViewModel).ToString());
            }

        }

        /// <summary>
        /// Runs when a popup closes and returns here, and applies its result to the working copy.
        /// The finally block sets CanNavigate back to true after the popup's round trip.
        /// </summary>
        public override async void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                base.OnNavigatedTo(parameters);
                if (parameters.ContainsKey("addEditSchedulePeriodPopupResult"))
                {
                    var result = parameters.GetValue<AddEditSchedulePeriodPopupResult>("addEditSchedulePeriodPopupResult");
                    switch (result.SchedulePeriodTimePopupMode)
                    {
                        case SchedulePeriodTimePopupMode.Add:
                            InsertPeriodForSelectedDay(result.SelectedDay, result.SelectedStartTime, result.SelectedEndTime, result.SelectedTemperature);
                            break;
                        // An edit is applied only while SelectedPeriod is set;
                        // ExecuteChangeTimeCommand sets it, and adding a period or picking a day
                        // clears it.
                        case SchedulePeriodTimePopupMode.Edit:
                            if (SelectedPeriod != null)
                            {
                                UpdateTimeForSelectedPeriod(result.SelectedPeriod, result.SelectedStartTime, result.SelectedEndTime, result.SelectedTemperature);
                            }
                            break;
                    }
                }
                if (parameters.ContainsKey("copyToDaysPopupResult"))
                {
                    var result = parameters.GetValue<CopyToDaysPopupResult>("copyToDaysPopupResult");
                    CopyPeriodsToSelectedDays(result.FromDay, result.ToDays);
                }
                // Only device-backed profiles check the link; the discard path in
                // ExecuteBackCommand clears _checkIfDeviceIsConnected so this step is skipped.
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
        /// Removes the period by reference from the day at index SelectedDay of DayData, which
        /// assumes the list is ordered by day number; the view is then refreshed without clearing
        /// first.
        /// </summary>
        public override void ExecuteDeletePeriod(object obj)
        {
            if (CanNavigate)
            {
                var period = obj as Period;
                CanNavigate = false;
                try
                {
                    TimerModeDetails.DayData[(byte)SelectedDay].Periods.Remove(period);
                    _hasUnsavedChanges = true;
                    LoadPeriodsForSelectedDay();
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
        /// With no unsaved changes it simply goes back. Otherwise it opens a common dialog whose
        /// two buttons either discard the edits and go back, or run the same save as the save
        /// command.
        /// </summary>
        public override async void ExecuteBackCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    if (_hasUnsavedChanges)
                    {
                        var commonDialogConfig = new CommonDialogConfig(
                            LanguageResources.UnsavedChanges,
                            LanguageResources.UnsavedChangesDetail,
                            messageContext: "ExecuteBackCommand"
                            );
                        commonDialogConfig.Buttons = new List<DialogButton>
                        {

                            new DialogButton
                            {
                                ButtonText = LanguageResources.DiscardChanges,
                                ButtonAction = async () =>
                                {
                                    CanNavigate = false;
                                    try
                                    {
                                        // Turned off before leaving so that a later OnNavigatedTo
                                        // on this page does not try to check or reconnect the
                                        // device.
                                        _checkIfDeviceIsConnected = false;
                                        await Task.Delay(100);
                                        await GoBack();
                                    }
                                    finally
                                    {
                                        CanNavigate = true;
                                    }
                                },
                            },
                            new DialogButton
                            {
                                ButtonText =  LanguageResources.SaveChanges,
                                IsBold = true,
                                TextColor = Color.FromHex("#0098D6"),
                                ButtonAction = async () =>
                                {
                                    await SaveSchedulePeriods();
                                }
                            }
                        };
                        INavigationParameters commonDialogParam = new NavigationParameters
                        {
                            { "commonDialogConfig", commonDialogConfig }
                        };
                        await NavigationService.NavigateAsync(nameof(CommonDialog), commonDialogParam);
                    }
                    else
                    {
                        await GoBack();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteBackCommand", typeof(ScheduleDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        public override async void ExecuteChangeTimeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {

                    var schedulePeriod = (Period)obj;
                    SelectedPeriod = schedulePeriod;
                    // Passes the day's other periods, leaving out the one being edited, so the
                    // popup does not count that period against itself.
                    var existingTimesInSchedule = Periods.Where(x => x != schedulePeriod).ToList();
                    // The literal min and max values go to the popup as shorts with checkForMinMax
                    // set, together with the profile's setpoint range parameter.
                    var param = new NavigationParameters
                    {
                        { "selectedSchedulePeriod", schedulePeriod },
                        { "selectedDay", SelectedDay },
                        { "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Edit },
                        { "existingTimesInSchedule", existingTimesInSchedule},
                        { "min",(short)7 },
                        {"max",(short)30 },
                        {"checkForMinMax",true },
                        {"setpointRangeParameter",SetpointRangeParameter }
                    };
                    await NavigationService.NavigateAsync(nameof(AddEditSchedulePeriodPage), param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteChangeTimeCommand", typeof(ScheduleDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Saving is blocked for the default profile; in every other case SaveSchedulePeriods
        /// decides between the server path and the device path.
        /// </summary>
        public override async void ExecuteSaveCommand(object obj)
        {
            if (!IsDefaultProfile)
            {
                await SaveSchedulePeriods();
            }
        }

        #region Device Disconnected

        /// <summary>
        /// Nothing is needed when a device connects, so this returns an already completed task.
        /// </summary>
        public override Task DeviceConnected()
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// Override base method to handle device connection lost. In here we try to reconnect to the device
        /// </summary>
        public override async Task DeviceConnectionLost()
        {
            if (!_isServerProfile)
            {
                await InitiateConnectionOverBLE(EConnectToApplianceMode.Reconnect, false);
            }
        }

        /// <summary>
        /// Called if device was disconnected and not repairable
        /// </summary>
        public override async Task DeviceConnectionLostAndNotRepairable()
        {
            // With Prism relative navigation, each "../" segment goes back one page, so this
            // leaves four pages when the link cannot be repaired.
            if (!_isServerProfile)
                await NavigationService.NavigateAsync("../../../../");
        }

        #endregion

        #region Private Functions

        /// <summary>
        /// Commits the edited working copy into the slot of the profile's
        /// ScheduleAndSetTemperatureParameter that matches _timerMode; any other mode leaves the
        /// parameter unchanged.
        /// </summary>
        public override void SetTimerDetails()
        {
            switch (_timerMode)
            {
                case EHeatingModeParamTimerMode.HomeAllDay:
                    ScheduleAndSetTemperatureParameter.HomeAllDayTimer = TimerModeDetails;
                    break;
                case EHeatingModeParamTimerMode.OutAllDay:
                    ScheduleAndSetTemperatureParameter.OutAllDayTimer = TimerModeDetails;
                    break;
                case EHeatingModeParamTimerMode.UserTimer:
                    ScheduleAndSetTemperatureParameter.UserTimer = TimerModeDetails;
                    break;
            }
        }

        /// <summary>
        /// Guarded by CanNavigate, so a second call made while a save is running does nothing. Any
        /// failure, including no connected device or a mismatched echo, goes to HandleError with
        /// the could-not-update message, and the page stays open.
        /// </summary>
        protected async Task SaveSchedulePeriods()
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Server profiles are not written to a device: the edit is committed and the
                    // profile is returned to the previous page straight away.
                    if (_isServerProfile)
                    {
                        SetTimerDetails();
                        var param = new NavigationParameters
                        {
                            {"editedProfile",SelectedToolkitProfile },
                        };
                        await NavigationService.GoBackAsync(param);
                    }
                    else
                    {
                        // The loading overlay stays up for the whole write and is removed when the
                        // using block ends, including when an exception leaves it.
                        using (_dialogs.Loading(LanguageResources.Saving, maskType: MaskType.Black))
                        {
                            var connectedDevice = _bleService.GetConnectedDevice();
                            if (connectedDevice == null)
                            {
                                throw new DeviceNotConnectedException("No device is connected");
                            }
                            // Save new device time details
                            Logger.LogEvent(String.Format("Calling appliance to write {0} schedule. New Value: {1}. Appliance Id: {2}", _timerMode, BitConverter.ToString(TimerModeDetails.GetBytesFromObject()), connectedDevice?.ApplianceId), "SaveSchedulePeriods", "ScheduleDetailsPageViewModel");
                            var writeresult = await _bleService.WriteTimerModeDetails(TimerModeDetails);
                            // The write counts as successful only when the bytes the device
                            // returns are identical to the bytes sent; only then is the profile
                            // changed and the page closed.
                            if (ByteArrayHelper.AreArraysEqual(TimerModeDetails.GetBytesFromObject(), writeresult.GetBytesFromObject()))
                            {
                                Logger.LogEvent(String.Format("Write result returned ok - assume appliance updated. {0} schedule: {1}. Appliance Id: {2}", _timerMode, BitConverter.ToString(TimerModeDetails.GetBytesFromObject()), connectedDevice?.ApplianceId), "SaveSchedulePeriods", "ScheduleDetailsPageViewModel");
                                SetTimerDetails();
                                var param = new NavigationParameters
                                {
                                    {"editedProfile",SelectedToolkitProfile },
                                };
                                await NavigationService.GoBackAsync(param);
                            }
                            else
                            {
                                throw new CharacteristicFailedWriteException(String.Format("{0} parameters failed to write.", _timerMode));
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    HandleError(e, "SaveSchedulePeriods", "ScheduleDetailsPageViewModel", _dialogMessages.CouldNotUpdateSchedule);
                }
                finally
                {
                    CanNavigate = true;
                };
            }
        }

        /// <summary>
        /// Runs on the main thread because it sets bound properties. A null timer only raises
        /// TimerDetailsLoadError, and the previous details and periods stay as they were.
        /// </summary>
        private void UpdateTimerDisplay(TimerModeDetails timerModeDetails)
        {
            try
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (timerModeDetails != null)
                    {
                        TimerDetailsLoadError = false;
                        TimerModeDetails = timerModeDetails;
                        // Kept as a separate deep clone so that later edits to TimerModeDetails
                        // cannot change the snapshot used for resets.
                        OriginalDayData = (List<DayData>)timerModeDetails.DayData.CloneFullObject();
                        LoadPeriodsForSelectedDay();
                    }
                    else
                    {
                        TimerDetailsLoadError = true;
                    }
                });
            }
            catch (Exception e)
            {
                Logger.LogException(e, "UpdateTimerDisplay", typeof(ScheduleDetailsPageViewModel).ToString());
            }
        }

        /// <summary>
        /// Finds both days by their Day value rather than by index. The current periods are removed
        /// through a ToList copy, so the list is not changed while it is being enumerated. Clones
        /// of the original periods are then added, so the snapshot stays usable for a second reset.
        /// In this method, originalPeriods holds the current periods and newPeriods holds the
        /// snapshot's.
        /// </summary>
        private void ResetScheduleToOriginal()
        {
            var selectedDayData = TimerModeDetails.DayData.First(x => x.Day == SelectedDay);
            var selectedOriginalDayData = OriginalDayData.First(x => x.Day == SelectedDay);
            var originalPeriods = selectedDayData.Periods;
            var newPeriods = selectedOriginalDayData.Periods;

            //Remove any existing changes to periods
            foreach (var originalPeriod in originalPeriods.ToList())
            {
                selectedDayData.Periods.Remove(originalPeriod);
            }

            //Add back in the original ones
            foreach (var originalPeriod in newPeriods)
            {
                selectedDayData.Periods.Add((Period)originalPeriod.CloneFullObject());
            }
            _hasUnsavedChanges = true;
            LoadPeriodsForSelectedDay(true);
        }

        private void ExecuteDaySelectedCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedPeriod = null;
                    // Convert.ToInt32 accepts a boxed number or a numeric string from the view, so
                    // "2" and 2 both select day 2.
                    var day = (EDayOfWeek)(byte)Convert.ToInt32(obj);
                    var changeDay = day != SelectedDay;
                    SelectedDay = day;
                    // Selecting the day that is already shown only clears SelectedPeriod and does
                    // not reload the list.
                    if (changeDay)
                    {
                        LoadPeriodsForSelectedDay();
                    }
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteDaySelectedCommand", typeof(ScheduleDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteAddSchedulePeriodCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    SelectedPeriod = null;
                    // Unlike the edit path, this passes the live Periods collection with every
                    // period of the day, because a new period must not clash with any of them.
                    var existingTimesInSchedule = Periods;
                    var param = new NavigationParameters
                    {
                        { "selectedDay", SelectedDay },
                        { "schedulePeriodTimePopupMode", SchedulePeriodTimePopupMode.Add },
                        { "existingTimesInSchedule", existingTimesInSchedule},
                        { "min",(short)7 },
                        {"max",(short)30 },
                        {"checkForMinMax",true },
                        {"setpointRangeParameter",SetpointRangeParameter }
                    };
                    await NavigationService.NavigateAsync(nameof(AddEditSchedulePeriodPage), param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteAddSchedulePeriodCommand", typeof(ScheduleDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        private async void ExecuteCopyDayCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Only the current day goes to the copy dialog; the chosen target days come
                    // back as a CopyToDaysPopupResult in OnNavigatedTo.
                    var param = new NavigationParameters
                    {
                        { "currentDay", SelectedDay}
                    };
                    await NavigationService.NavigateAsync(nameof(DialogCopyToDay), param);
                }
                catch (Exception e)
                {
                    Logger.LogException(e, "ExecuteCopyDayCommand", typeof(ScheduleDetailsPageViewModel).ToString());
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Looks the day up by its Day value and orders the periods by StartTime, so periods
        /// appended out of order still appear sorted. If no day matches, First throws; the error is
        /// logged and Periods keeps its old or cleared value.
        /// </summary>
        private void LoadPeriodsForSelectedDay(bool clearFirst = false)
        {
            if (clearFirst)
            {
                Periods = new ObservableCollection<Period>();
                SelectedPeriod = null;
            }
            try
            {
                var newPeriods = TimerModeDetails.DayData.First(x => x.Day == SelectedDay).Periods.OrderBy(x => x.StartTime).ToList();
                // A day may hold at most four periods: with 3 periods adding stays allowed and the
                // text is formatted with 3 and 4, while with 4 the add option is turned off.
                AllowAddPeriod = newPeriods.Count() < 4;
                PeriodCountText = String.Format(LanguageResources.XofYTimePeriod, newPeriods.Count(), 4);
                Periods = new ObservableCollection<Period>(newPeriods);
            }
            catch (Exception e)
            {
                Logger.LogException(e, "LoadPeriodsForSelectedDay", typeof(ScheduleDetailsPageViewModel).ToString());
            }

        }

        private void UpdateTimeForSelectedPeriod(Period selectedPeriod, TimeSpan selectedStartTime, TimeSpan selectedEndTime, int selectedTemperature)
        {
            //Update existing object
            var objToUpdate = TimerModeDetails.DayData[(byte)SelectedDay].Periods.FirstOrDefault(x => x == selectedPeriod);
            if (objToUpdate != null)
            {
                objToUpdate.StartTime = selectedStartTime;
                objToUpdate.EndTime = selectedEndTime;
                // The int is narrowed to a byte without a range check here, so in the default
                // unchecked context 300 would be stored as 44.
                objToUpdate.Temperature = (byte)selectedTemperature;

                _hasUnsavedChanges = true;
                LoadPeriodsForSelectedDay(true);
            }

        }

        /// <summary>
        /// Each target day gets a new list of newly built periods, copying only StartTime, EndTime
        /// and Temperature, so later edits to one day do not change another. If fromDay is also
        /// among the targets, its slot gets a new list while from still points at the old one, so
        /// the day ends up with the same periods. An empty toDays copies nothing but still marks
        /// the schedule as changed.
        /// </summary>
        private void CopyPeriodsToSelectedDays(short fromDay, List<short> toDays)
        {
            var from = TimerModeDetails.DayData[fromDay].Periods;
            foreach (var day in toDays)
            {
                TimerModeDetails.DayData[day].Periods = new List<Period>();
                foreach (var period in from)
                {
                    TimerModeDetails.DayData[day].Periods.Add(new Period
                    {
                        StartTime = period.StartTime,
                        EndTime = period.EndTime,
                        Temperature = period.Temperature
                    });
                }
            }
            
            _hasUnsavedChanges = true;
            // A full clear and reload is needed because the selected day may have been one of the
            // overwritten days.
            LoadPeriodsForSelectedDay(true);
        }

        /// <summary>
        /// The new period is appended to the day at index SelectedDay of DayData; the sort in
        /// LoadPeriodsForSelectedDay puts it in time order on screen.
        /// </summary>
        private void InsertPeriodForSelectedDay(short selectedDay, TimeSpan selectedStartTime, TimeSpan selectedEndTime, int selectedTemperature)
        {
            
            var newPeriod = new Period
            {
                StartTime = selectedStartTime,
                EndTime = selectedEndTime,
                Temperature = (byte)selectedTemperature
            };

            _hasUnsavedChanges = true;
            TimerModeDetails.DayData[(byte)SelectedDay].Periods.Add(newPeriod);
            LoadPeriodsForSelectedDay(true);
        }

        #endregion
    }
}
