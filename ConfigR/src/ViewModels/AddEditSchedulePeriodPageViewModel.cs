/*
 * Lets the user add or edit one schedule period made of a start time, an end time and a
 * temperature, then hands the result back to the page that opened it. Initialize reads the
 * navigation parameters to set the title, the allowed temperature range, the period being edited
 * and the day's other periods. Value holds the temperature in Celsius, and DisplayValue holds the
 * same figure in the app's chosen unit; CompareValuesEntry and CompareValuesSlider keep the two in
 * step. The time commands open the shared dialog page with a time picker, and Save checks the
 * times and overlaps before going back with a result object.
 */
using ConfigR.Common.Constants;
using ConfigR.Common.Util;
using ConfigR.Model;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileControls;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class AddEditSchedulePeriodPageViewModel : BaseViewModel
    {
        #region Commands

        public ICommand BackCommand { get; set; }

        public ICommand SaveCommand { get; set; }
        
        public ICommand SelectStartTimeCommand { get; set; }

        public ICommand SelectEndTimeCommand { get; set; }

        #endregion
        
        /// <summary>
        /// Starting temperature shown before Initialize loads a period; Value below starts at the
        /// same figure.
        /// </summary>
        private double _displayValue = 18;
        private string _endTimeString = "00:00";
        /// <summary>
        /// Defaults used as the range when the "max" and "min" parameters are absent, and these
        /// bounds also clamp a loaded period's temperature.
        /// </summary>
        private int _max = 30;
        private int _min = 7;
        /// <summary>
        /// Starts empty so the overlap check in ExecuteSaveCommand finds nothing when no existing
        /// periods are passed in.
        /// </summary>
        private List<Period> _otherPeriodsInDay = new List<Period>();
        private string _startTimeString = "00:00";
        private double _tickFrequency = 1;
        private double _value = 18;
        /// <summary>
        /// Only becomes true when a non-null range parameter was supplied, so the clamps in
        /// Initialize can read _setpointRangeParameter without a null check.
        /// </summary>
        private bool _checkForMinMax;
        private bool _isError;
        private string _maxText;
        private string _minText;
        private SchedulePeriodTimePopupMode _schedulePeriodTimePopupMode;
        /// <summary>
        /// Not used here except to be copied into the result returned by ExecuteSaveCommand.
        /// </summary>
        private short _selectedDay;
        private TimeSpan _selectedEndTime;
        private TimeSpan _selectedStartTime;
        private SetpointRangeParameter _setpointRangeParameter;
        private string _title;
        /// <summary>
        /// Stays null unless a period is passed in, and is returned unchanged as SelectedPeriod so
        /// the caller can tell which period was edited.
        /// </summary>
        private Period _toolkitProfileSchedulePeriod;
        private readonly DialogMessages _dialogMessages;
        
        /// <summary>
            /// Default constructor of the view model
            /// </summary>
            /// <param name="navigationService"></param>
            /// <param name="dialogMessages"></param>
        public AddEditSchedulePeriodPageViewModel(INavigationService navigationService, DialogMessages dialogMessages)
            : base(navigationService)
        {
            _dialogMessages = dialogMessages;
            BackCommand = new Command(ExecuteBackCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            SelectStartTimeCommand = new Command(ExecuteSelectStartTimeCommand);
            SelectEndTimeCommand = new Command(ExecuteSelectEndTimeCommand);
        }
        
        public int Min
        {
            get => _min;
            set => SetProperty(ref _min, value);
        }

        public int Max
        {
            get => _max;
            set => SetProperty(ref _max, value);
        }

        public double Value
        {
            get => _value;
            // Rounds to one decimal before storing, so for example 21.46 is kept as 21.5 and a
            // change notice is only raised when the rounded figure differs.
            set => SetProperty(ref _value, Math.Round(value, 1));
        }

        public double DisplayValue
        {
            get => _displayValue;
            set => SetProperty(ref _displayValue, Math.Round(value, 1));
        }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public string MinText
        {
            get => _minText;
            set => SetProperty(ref _minText, value);
        }

        public string MaxText
        {
            get => _maxText;
            set => SetProperty(ref _maxText, value);
        }

        public double TickFrequency
        {
            get => _tickFrequency;
            set => SetProperty(ref _tickFrequency, value);
        }
        public string StartTimeString
        {
            get => _startTimeString;
            set => SetProperty(ref _startTimeString, value);
        }

        public TimeSpan SelectedStartTime
        {
            get => _selectedStartTime;

            set
            {
                // Setting the TimeSpan also refreshes the bound text; the hh\:mm format turns 7
                // hours 30 minutes into "07:30" and drops any whole days.
                SetProperty(ref _selectedStartTime, value);
                StartTimeString = value.ToString(@"hh\:mm");
                RaisePropertyChanged("StartTimeString");
            }
        }

        public string EndTimeString
        {
            get => _endTimeString;
            set => SetProperty(ref _endTimeString, value);
        }

        public TimeSpan SelectedEndTime
        {
            get => _selectedEndTime;

            set
            {
                SetProperty(ref _selectedEndTime, value);
                EndTimeString = value.ToString(@"hh\:mm");
                RaisePropertyChanged("EndTimeString");
            }
        }
        
        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        #region Overrides

        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // The range bounds only apply when "checkForMinMax" is present and true and a
                // range parameter is given; a null range leaves _checkForMinMax false.
                if (parameters.ContainsKey("checkForMinMax") &&
                    parameters.GetValue<bool>("checkForMinMax") &&
                    parameters.ContainsKey("setpointRangeParameter"))
                {
                    _setpointRangeParameter =
                        parameters.GetValue<SetpointRangeParameter>("setpointRangeParameter");

                    if (_setpointRangeParameter != null)
                    {
                        _checkForMinMax = parameters.GetValue<bool>("checkForMinMax");
                    }
                }

                if (parameters.ContainsKey("schedulePeriodTimePopupMode"))
                {
                    _schedulePeriodTimePopupMode =
                        parameters.GetValue<SchedulePeriodTimePopupMode>(
                            "schedulePeriodTimePopupMode");

                    // Any other mode value leaves Title as it was.
                    if (_schedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Add)
                    {
                        Title = LanguageResources.AddPeriod;
                    }

                    else if (_schedulePeriodTimePopupMode == SchedulePeriodTimePopupMode.Edit)
                    {
                        Title = LanguageResources.EditPeriod;
                    }
                }

                // Min and Max are read before "selectedSchedulePeriod" so that the loaded
                // temperature is clamped against the values set here, or against the defaults of 7
                // and 30 if these keys are missing.
                if (parameters.ContainsKey("min"))
                {
                    int min = parameters.GetValue<int>("min");
                    // The requested minimum is raised to the range's minimum when checking is on,
                    // e.g. 5 with a range minimum of 7 gives 7, while 10 stays 10; without
                    // checking it is used as given.
                    Min = _checkForMinMax ? min < _setpointRangeParameter.Min ? _setpointRangeParameter.Min : min : min;
                    // Min itself stays in Celsius; only the label text is converted when the app
                    // shows Fahrenheit.
                    MinText = Convert.ToString(App.TemperatureUnit == ETemperatureUnit.Fahrenheit ? TemperatureConversionHelper.ConvertToFahrenheit(Min) : Min);
                }

                if (parameters.ContainsKey("max"))
                {
                    int max = parameters.GetValue<int>("max");
                    // Mirrors the minimum: a requested 35 with a range maximum of 30 gives 30.
                    Max = _checkForMinMax ? max > _setpointRangeParameter.Max ? _setpointRangeParameter.Max : max : max;
                    MaxText = Convert.ToString(App.TemperatureUnit == ETemperatureUnit.Fahrenheit ? TemperatureConversionHelper.ConvertToFahrenheit(Max) : Max);
                }

                if (parameters.ContainsKey("tickFrequency"))
                {
                    TickFrequency = parameters.GetValue<double>("tickFrequency");
                }

                if (parameters.ContainsKey("selectedDay"))
                {
                    _selectedDay = parameters.GetValue<short>("selectedDay");
                }

                if (parameters.ContainsKey("selectedSchedulePeriod"))
                {
                    _toolkitProfileSchedulePeriod = parameters.GetValue<Period>("selectedSchedulePeriod");
                    // The stored temperature is clamped into Min..Max, so a period saved at 35
                    // opens at 30 when Max is 30, and at 7 if it was below a Min of 7.
                    var value = _toolkitProfileSchedulePeriod.Temperature;

                    if (value < Min)
                    {
                        value = (short)Min;
                    }

                    if (value > Max)
                    {
                        value = (short)Max;
                    }

                    Value = value;
                    // DisplayValue is derived from the clamped Value rather than from the raw
                    // stored temperature.
                    DisplayValue = App.TemperatureUnit == ETemperatureUnit.Fahrenheit ? TemperatureConversionHelper.ConvertToFahrenheit(Value) : Value;
                    // These setters also refresh StartTimeString and EndTimeString for the labels.
                    SelectedStartTime = _toolkitProfileSchedulePeriod.StartTime;
                    SelectedEndTime = _toolkitProfileSchedulePeriod.EndTime;
                }

                if (parameters.ContainsKey("existingTimesInSchedule"))
                {
                    // These periods are what ExecuteSaveCommand tests the new time range against
                    // for overlaps.
                    _otherPeriodsInDay =
                        parameters.GetValue<IEnumerable<Period>>("existingTimesInSchedule").ToList();
                }
            }
            catch (Exception exception)
            {
                // An exception stops the remaining parameters from being read, and the page keeps
                // whatever was set before it.
                Logger.LogException(exception, "Initialize", typeof(AddEditSchedulePeriodPageViewModel).ToString(), "");
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
            /// In order to keep the entry value & slider value synchronized
            /// </summary>
            /// <param name="newValue"></param>
        public void CompareValuesEntry(double newValue)
        {
            try
            {
                var tempValue = App.TemperatureUnit == ETemperatureUnit.Fahrenheit
                    ? TemperatureConversionHelper.ConvertToCelsius(newValue)
                    : newValue;

                // A nonzero difference of 0.09 or less is ignored, which stops round-trip unit
                // conversion from rewriting Value; e.g. with Value 20, typing 20.05 changes
                // nothing, typing 25 with Max 30 sets Value and DisplayValue to 25.
                if ((Math.Abs(Value - tempValue) > 0.09 || (Value - tempValue) == 0) && (tempValue >= Min && tempValue <= Max))
                {
                    Value = tempValue;
                    IsError = false;
                    DisplayValue = App.TemperatureUnit == ETemperatureUnit.Fahrenheit
                        ? TemperatureConversionHelper.ConvertToFahrenheit(Value)
                        : Value;
                }

                else if (Math.Abs(Value - tempValue) > 0.09 && tempValue > Max)
                {
                    Value = Max;
                    IsError = true;
                }
                           
                else if (Math.Abs(Value - tempValue) > 0.09 && tempValue < Min)
                {
                    Value = Min;
                    IsError = true;
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "CompareValuesEntry", typeof(AddEditSchedulePeriodPageViewModel).ToString(), "");
            }
        }

        /// <summary>
            /// In order to keep the entry value & slider value synchronized
            /// </summary>
        public void CompareValuesSlider()
        {
            try
            {
                var value = App.TemperatureUnit == ETemperatureUnit.Fahrenheit
                    ? TemperatureConversionHelper.ConvertToCelsius(DisplayValue)
                    : DisplayValue;

                if (Math.Abs(Value - value) > 0.09)
                {
                    DisplayValue = App.TemperatureUnit == ETemperatureUnit.Fahrenheit
                        ? TemperatureConversionHelper.ConvertToFahrenheit(Value)
                        : Value;
                    IsError = false;
                }
            }
            catch(Exception e)
            {
                Logger.LogException(e, "CompareValuesSlider", typeof(AddEditSchedulePeriodPageViewModel).ToString(), "");
            }
        }

        #endregion
        #region Private Functions

        /// <summary>        
        /// Go back to the previous page
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteBackCommand(object obj)
        {
            // CanNavigate blocks a second tap while navigation is running, and the finally block
            // restores it even if GoBackAsync throws.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the back button - closing AddEditSchedulePeriod page.", "ExecuteBackCommand", "AddEditSchedulePeriodPageViewModel", "");

                    await NavigationService.GoBackAsync();
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteBackCommand", typeof(AddEditSchedulePeriodPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Show start time picker
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSelectStartTimeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    Logger.LogEvent("User has pressed the start time - opening time picker", "ExecuteSelectStartTimeCommand", "AddEditSchedulePeriodPageViewModel", "");
                    // The picker opens on the current start time.
                    var timePicker = CommonDialogContentTypes.GetTimePicker();
                    timePicker.SelectedTime = SelectedStartTime;

                    var dialogConfig = new CommonDialogConfig(timePicker, "ExecuteSelectStartTimeCommand");

                    // The Cancel button has no action, so closing with it leaves both times
                    // unchanged.
                    var buttons = new List<DialogButton>
                    {
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel,
                        },
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.OKUppercase,
                            ButtonAction = () =>
                            {
                                // When the new start is later than the end, the end is moved to
                                // the same time, e.g. end 08:00 and new start 09:00 give 09:00 for
                                // both; Save then rejects the equal times until the end is
                                // changed.
                                SelectedStartTime = (TimeSpan)timePicker.SelectedTime;
                                if (SelectedStartTime > SelectedEndTime)
                                {
                                    SelectedEndTime = (TimeSpan)timePicker.SelectedTime;
                                }

                                return Task.CompletedTask;
                            },
                            Style = (Style)Xamarin.Forms.Application.Current.Resources["popupButtonLabelBlue"],                            
                        }
                    };

                    dialogConfig.Buttons = buttons;
                    // The dialog page receives its content and buttons through the
                    // "commonDialogConfig" parameter.
                    var param = new NavigationParameters { { "commonDialogConfig", dialogConfig } };
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteSelectStartTimeCommand", typeof(AddEditSchedulePeriodPageViewModel).ToString(), "");
                }
                finally
                {
                    // Released once NavigateAsync returns, so the lock covers only opening the
                    // dialog, not the user's later choice.
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Show end time picker
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSelectEndTimeCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    TimePickerContent timePicker = CommonDialogContentTypes.GetTimePicker();
                    timePicker.SelectedTime = SelectedEndTime;

                    var dialogConfig = new CommonDialogConfig(timePicker, "ExecuteSelectEndTimeCommand");

                    var buttons = new List<DialogButton>
                    {
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.Cancel
                        },
                        new DialogButton()
                        {
                            ButtonText = LanguageResources.OKUppercase,
                            ButtonAction = () =>
                            {
                                // The end time is taken as picked with no adjustment; an end
                                // before the start is caught by ExecuteSaveCommand instead.
                                SelectedEndTime = (TimeSpan)timePicker.SelectedTime;
                                return Task.CompletedTask;
                            },
                            Style = (Style)Xamarin.Forms.Application.Current.Resources["popupButtonLabelBlue"],                            
                        }
                    };

                    dialogConfig.Buttons = buttons;
                    var param = new NavigationParameters { { "commonDialogConfig", dialogConfig } };
                    await NavigationService.NavigateAsync("CommonDialog", param);
                    Logger.LogEvent("User has pressed the end time - opening time picker", "ExecuteSelectEndTimeCommand", "AddEditSchedulePeriodPageViewModel", "");
                }
                catch (Exception exception)
                {
                    Logger.LogException(exception, "ExecuteSelectEndTimeCommand", typeof(AddEditSchedulePeriodPageViewModel).ToString(), "");
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Validate the period and return it to the previous page
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSaveCommand(object obj)
        {
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    // Checks run in order: end before start, then equal times, then overlap with
                    // other periods; each failure shows a dialog and keeps the page open.
                    if (SelectedEndTime < SelectedStartTime)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.EndTimeCannotBeBeforeStartTime, true);
                    }
                    else if (SelectedStartTime == SelectedEndTime)
                    {
                        await ShowSimpleDialogMessage(_dialogMessages.StandAndEndTimesCannotBeEqual, true);
                    }

                    else
                    {
                        // Two ranges overlap when each starts before the other ends, so touching
                        // periods are allowed: an existing 08:00 to 10:00 and a new 10:00 to 12:00
                        // pass because 10:00 < 10:00 is false, while a new 09:00 to 11:00 is
                        // rejected.
                        var countOtherPeriodsDuringTime =
                            _otherPeriodsInDay.Any(c => c.StartTime < SelectedEndTime &&
                                                      SelectedStartTime < c.EndTime);

                        if (countOtherPeriodsDuringTime)
                        {
                            await ShowSimpleDialogMessage(_dialogMessages.PeriodAlreadyExistsForSelectedTimeRange, true);
                        }
                        else
                        {
                            var result = new AddEditSchedulePeriodPopupResult()
                            {
                                SelectedStartTime = SelectedStartTime,
                                SelectedEndTime = SelectedEndTime,
                                SelectedTemperature = (int)Math.Round(Value, MidpointRounding.AwayFromZero),
                                SelectedDay = _selectedDay,
                                SchedulePeriodTimePopupMode = _schedulePeriodTimePopupMode,
                                SelectedPeriod = _toolkitProfileSchedulePeriod,
                            };

                            var param = new NavigationParameters{{"addEditSchedulePeriodPopupResult", result}};
                            Logger.LogEvent("User has pressed the save button - going back to save changes.", "ExecuteSaveCommand", "AddEditSchedulePeriodPageViewModel", "");
                            // The result travels back under the key
                            // "addEditSchedulePeriodPopupResult", which the previous page must
                            // read to apply the change.
                            await NavigationService.GoBackAsync(param);
                        }
                    }
                }
                catch (Exception exception)
                {
                    // Save errors go through HandleError instead of only being logged, unlike the
                    // other commands.
                    HandleError(exception, "ExecuteSaveCommand", typeof(AddEditSchedulePeriodPageViewModel).ToString());
                }
                finally
                {
                    // Also runs after a validation dialog, so the user can correct the times and
                    // press Save again.
                    CanNavigate = true;
                }
            }
        }

        #endregion
    }
}
