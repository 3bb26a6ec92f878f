/*
 * Lets the user pick one number (a temperature, an offset or a percentage, depending on the mode)
 * between a minimum and a maximum, and can also ask for a date and time or a boost duration. It
 * then hands the result back to the page that opened it. Initialize reads the caller's navigation
 * parameters into bounds, labels, visibility flags and a starting value, and the view calls
 * CompareValuesEntry or CompareValuesSlider as the user edits. Value holds the number in the
 * stored unit, while DisplayValue holds it in the user's unit when conversion applies. Saving
 * returns Value, the mode, the merged date and time and the duration through GoBackAsync; the two
 * picker commands open a shared dialog page whose OK buttons write back into SelectedTime or
 * SelectedDate.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using ConfigR.Common;
using ConfigR.Common.Constants;
using ConfigR.Common.Util;
using ConfigR.Model.BluetoothParameters;
using ConfigR.Resx;
using MobileControls.Common;
using MobileControls.Common.Utils;
using MobileControls.Model.ControlModels;
using MobileControls.Models;
using MobileControls.Models.Interfaces;
using Prism.Navigation;
using Xamarin.Forms;

namespace ConfigR.ViewModels
{
    public class SetTemperaturePageViewModel : BaseViewModel
    {
        /// <summary>
        /// Set only when the caller asks for it and also passes a non-null SetpointRangeParameter;
        /// while true, the caller's min and max are narrowed to that parameter's range.
        /// </summary>
        private bool _checkForMinMax;
        private string _description;
        private double _displayValue;
        private bool _isError;
        private double _max;
        private string _maxText;
        private double _min;
        private string _minText;
        /// <summary>
        /// Date and time are kept apart so each has its own picker, and they are merged into one
        /// DateTime only when saving.
        /// </summary>
        private DateTime _selectedDate;
        private TimeSpan _selectedTime;
        /// <summary>
        /// Read only while _checkForMinMax is true, and that flag is set only after this field was
        /// found to be non-null.
        /// </summary>
        private SetpointRangeParameter _setpointRangeParameter;
        /// <summary>
        /// Kept from Initialize so it can be echoed back to the caller on save; it stays at the
        /// enum default when no mode parameter is passed.
        /// </summary>
        private eSetTemperatureModes _setTemperatureMode;
        private bool _showBoostDuration;
        private bool _showDateTime;
        private string _title;
        private double _value;
        private bool _allowChangeDuration = true;
        private bool _allowChangeTemperature = true;
        private string _boostDurationSubtitle = string.Empty;
        /// <summary>
        /// When true and the app unit is Fahrenheit, labels and DisplayValue are converted for
        /// display and typed entries are converted back before comparison; when false, every number
        /// is shown as stored.
        /// </summary>
        private bool _convertDisplayedTempToGlobalUnit = true;
        private string _selectedDateString = DateTime.Today.ToString("dd MMMM yyyy");
        /// <summary>
        /// Holds an ERunbackParamTime cast to short; the save command casts it back to the enum.
        /// </summary>
        private short _selectedDuration;
        private string _selectedTimeString = "00:00";
        /// <summary>
        /// The four hour buttons start visible and are hidden only when a maxDuration parameter
        /// arrives.
        /// </summary>
        private bool _show1Hour = true;
        private bool _show2Hour = true;
        private bool _show3Hour = true;
        private bool _show4Hour = true;
        /// <summary>
        /// The slider step stays 1 unless the caller passes tickFrequency.
        /// </summary>
        private double _tickFrequency = 1;

        public SetTemperaturePageViewModel(INavigationService navigationService) : base(navigationService)
        {
            GoBackCommand = new Command(ExecuteGoBackCommand);
            SaveCommand = new Command(ExecuteSaveCommand);
            SelectTimeCommand = new Command(ExecuteSelectTimeCommand);
            SelectDateCommand = new Command(ExecuteSelectDateCommand);
            DurationSelectedCommand = new Command(ExecuteDurationSelectedCommand);
            // Defaults to one hour from now, taking the date from the shifted DateTime, so at
            // 23:30 the result is the next day at 00:30.
            var oneHourInTheFutureDateTime = DateTime.Now.AddHours(1);
            var oneHourInTheFutureTimeSpan = oneHourInTheFutureDateTime.TimeOfDay;

            SelectedDate = oneHourInTheFutureDateTime.Date;
            // Seconds are dropped so the stored time matches what the hh:mm SelectedTimeString
            // shows.
            SelectedTime = new TimeSpan(oneHourInTheFutureTimeSpan.Hours,
                oneHourInTheFutureTimeSpan.Minutes, 0);
        }

        #region Commands

        public ICommand GoBackCommand { get; set; }
        public ICommand SaveCommand { get; set; }
        public ICommand SelectTimeCommand { get; set; }
        public ICommand SelectDateCommand { get; set; }
        public ICommand DurationSelectedCommand { get; set; }

        #endregion

        #region Public Property Notifications

        public double Min
        {
            get => _min;
            set => SetProperty(ref _min, value);
        }

        public double Max
        {
            get => _max;
            set => SetProperty(ref _max, value);
        }

        public double Value
        {
            get => _value;
            // Rounded to one decimal before SetProperty compares, using Math.Round's default
            // round-half-to-even rule, so 21.25 becomes 21.2. A change smaller than the rounding
            // step can leave the value unchanged and raise no notification.
            set => SetProperty(ref _value, Math.Round(value, 1));
        }
        public double DisplayValue
        {
            get => _displayValue;
            // Rounded like Value; this is the number the view shows, in Fahrenheit when conversion
            // applies, so it can differ from Value even when the two agree.
            set => SetProperty(ref _displayValue, Math.Round(value, 1));
        }

        public bool IsError
        {
            get => _isError;
            set => SetProperty(ref _isError, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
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

        public DateTime SelectedDate
        {
            get => _selectedDate;
            set
            {
                SetProperty(ref _selectedDate, value);
                // Every date assignment also rewrites SelectedDateString as a two-digit day, full
                // month name and four-digit year in the current culture.
                SelectedDateString = value.ToString("dd MMMM yyyy");
                RaisePropertyChanged(nameof(SelectedDateString));
            }
        }

        public string SelectedDateString
        {
            get => _selectedDateString;
            set => SetProperty(ref _selectedDateString, value); 
        }

        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                SetProperty(ref _selectedTime, value);
                // The escaped colon gives hours and minutes only, so 7 hours 5 minutes becomes
                // "07:05"; any whole days in the TimeSpan are not shown.
                SelectedTimeString = value.ToString(@"hh\:mm");
                RaisePropertyChanged(nameof(SelectedTimeString));
            }
        }

        public string SelectedTimeString
        {
            get => _selectedTimeString;
            set => SetProperty(ref _selectedTimeString, value); 
        }

        public bool ShowDateTime
        {
            get => _showDateTime;
            set => SetProperty(ref _showDateTime, value);
        }

        public bool ShowBoostDuration
        {
            get => _showBoostDuration;
            set => SetProperty(ref _showBoostDuration, value);
        }

        public bool ConvertDisplayedTempToGlobalUnit
        {
            get => _convertDisplayedTempToGlobalUnit;
            set => SetProperty(ref _convertDisplayedTempToGlobalUnit, value);
        }

        public short SelectedDuration
        {
            get => _selectedDuration;
            set => SetProperty(ref _selectedDuration, value);
        }

        public bool Show1Hour
        {
            get => _show1Hour;
            set => SetProperty(ref _show1Hour, value);
        }

        public bool Show2Hour
        {
            get => _show2Hour;
            set => SetProperty(ref _show2Hour, value);
        }

        public bool Show3Hour
        {
            get => _show3Hour;
            set => SetProperty(ref _show3Hour, value);
        }

        public bool Show4Hour
        {
            get => _show4Hour;
            set => SetProperty(ref _show4Hour, value);
        }

        public bool AllowChangeTemperature
        {
            get => _allowChangeTemperature;
            set => SetProperty(ref _allowChangeTemperature, value);
        }

        public bool AllowChangeDuration
        {
            get => _allowChangeDuration;
            set => SetProperty(ref _allowChangeDuration, value);
        }

        public string BoostDurationSubtitle
        {
            get => _boostDurationSubtitle;
            set => SetProperty(ref _boostDurationSubtitle, value);
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Reads each optional parameter in an order that later steps rely on: the conversion flag
        /// before the min and max labels, min and max before the starting value is clamped, and the
        /// two allow flags before the mode text is chosen. Any exception, including the one thrown
        /// for an unknown mode, is logged and stops reading, so the parameters after the failing
        /// one keep their defaults.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            base.Initialize(parameters);

            try
            {
                // Search for MinMax values in params
                if (parameters.ContainsKey("checkForMinMax") &&
                    parameters.GetValue<bool>("checkForMinMax") &&
                    parameters.ContainsKey("setpointRangeParameter"))
                {
                    _setpointRangeParameter = parameters.GetValue<SetpointRangeParameter>("setpointRangeParameter");
                    if (_setpointRangeParameter != null)
                    {
                        // The bounds check is switched on only when the range object itself
                        // arrived non-null.
                        _checkForMinMax = parameters.GetValue<bool>("checkForMinMax");
                    }
                }

                ShowDateTime = parameters.ContainsKey("showDateTime") && parameters.GetValue<bool>("showDateTime");

                ShowBoostDuration = parameters.ContainsKey("showBoostDuration") && parameters.GetValue<bool>("showBoostDuration");

                if (parameters.ContainsKey("convertDisplayedTempToGlobalUnit"))
                {
                    ConvertDisplayedTempToGlobalUnit = parameters.GetValue<bool>("convertDisplayedTempToGlobalUnit");
                }

                // Set the minimum value using params
                if (parameters.ContainsKey("min"))
                {
                    var minTemp = parameters.GetValue<double>("min");
                    // With checking on, a minimum below the range is raised to it: min 3 with a
                    // range minimum of 5 gives Min 5, while min 7 stays 7. MinText is built from
                    // the final Min and converted to Fahrenheit only when conversion is on and the
                    // app unit is Fahrenheit.
                    Min = _checkForMinMax ? minTemp < _setpointRangeParameter.Min ? _setpointRangeParameter.Min : minTemp : minTemp;
                    MinText = Convert.ToString(ConvertDisplayedTempToGlobalUnit ? App.TemperatureUnit == Common.Constants.ETemperatureUnit.Fahrenheit ? TemperatureConversionHelper.ConvertToFahrenheit(Min) : Min : Min);
                }

                // Set the maximum value using params
                if (parameters.ContainsKey("max"))
                {
                    var maxTemp = parameters.GetValue<double>("max");
                    // Mirrors the minimum: a maximum above the range is lowered to it, so max 35
                    // with a range maximum of 30 gives Max 30.
                    Max = _checkForMinMax ? maxTemp > _setpointRangeParameter.Max ? _setpointRangeParameter.Max : maxTemp : maxTemp;
                    MaxText = Convert.ToString(ConvertDisplayedTempToGlobalUnit ? App.TemperatureUnit == Common.Constants.ETemperatureUnit.Fahrenheit ? TemperatureConversionHelper.ConvertToFahrenheit(Max) : Max : Max);
                }

                // Min and Max must already be set at this point; if no "max" parameter was passed,
                // Max is still 0, so any positive starting value is clamped to 0.
                if (parameters.ContainsKey("value"))
                {
                    var val = parameters.GetValue<double>("value");

                    // Clamps into [Min, Max], so a value of 40 with Max 30 becomes 30. The Min
                    // test runs first, so if Min were above Max the result would be Max.
                    if (val < Min)
                    {
                        val = Min;
                    }

                    if (val > Max)
                    {
                        val = Max;
                    }

                    Value = val;
                    // DisplayValue comes from the rounded and clamped Value, not from the raw
                    // parameter.
                    DisplayValue = ConvertDisplayedTempToGlobalUnit ? App.TemperatureUnit == Common.Constants.ETemperatureUnit.Fahrenheit ? TemperatureConversionHelper.ConvertToFahrenheit(Value) : Value : Value;
                }

                if (parameters.ContainsKey("unit"))
                {
                    TempUnit = parameters.GetValue<string>("unit");
                }

                if (parameters.ContainsKey("tickFrequency"))
                {
                    TickFrequency = parameters.GetValue<double>("tickFrequency");
                }

                if (parameters.ContainsKey("selectedDateTime"))
                {
                    var dateTime = parameters.GetValue<DateTime>("selectedDateTime");

                    // A caller-supplied date and time replace the one-hour-ahead default set in
                    // the constructor.
                    SelectedDate = dateTime.Date;
                    SelectedTime = dateTime.TimeOfDay;
                }

                if (parameters.ContainsKey("selectedDuration"))
                {
                    SelectedDuration = (short) parameters.GetValue<ERunbackParamTime>("selectedDuration");
                }

                if (parameters.ContainsKey("maxDuration"))
                {
                    var maxDuration = parameters.GetValue<ERunbackParamTime>("maxDuration");

                    // Each flag hides a button longer than maxDuration. ThirtyMins hides all four,
                    // SixtyMins shows only 1 hour, OneTwentyMins shows 1 and 2 hours, and
                    // OneEightyMins shows 1 to 3 hours. Any other value shows all four.
                    Show1Hour = maxDuration != ERunbackParamTime.ThirtyMins;
                    Show2Hour = maxDuration != ERunbackParamTime.ThirtyMins && maxDuration != ERunbackParamTime.SixtyMins;
                    Show3Hour = maxDuration != ERunbackParamTime.ThirtyMins && maxDuration != ERunbackParamTime.SixtyMins &&
                                maxDuration != ERunbackParamTime.OneTwentyMins;
                    Show4Hour = maxDuration != ERunbackParamTime.ThirtyMins && maxDuration != ERunbackParamTime.SixtyMins &&
                                maxDuration != ERunbackParamTime.OneTwentyMins && maxDuration != ERunbackParamTime.OneEightyMins;
                }

                // Both allow flags are read before the mode switch below, because the Boost case
                // picks its description and duration subtitle from them.
                if (parameters.ContainsKey("allowChangeTemperature"))
                {
                    AllowChangeTemperature = parameters.GetValue<bool>("allowChangeTemperature");
                }

                if (parameters.ContainsKey("allowChangeDuration"))
                {
                    AllowChangeDuration = parameters.GetValue<bool>("allowChangeDuration");
                }

                if (parameters.ContainsKey("setTemperatureMode"))
                {
                    _setTemperatureMode = parameters.GetValue<eSetTemperatureModes>("setTemperatureMode");

                    // Sets the title and description for each mode. Only Boost also sets
                    // BoostDurationSubtitle, and several modes share the generic description text.
                    switch (_setTemperatureMode)
                    {
                        case eSetTemperatureModes.Setback:
                            Title = LanguageResources.SetbackTemperature;
                            Description = LanguageResources.SetbackTemperatureDesc;
                            break;
                        case eSetTemperatureModes.Away:
                            Title = LanguageResources.AwayTemperature;
                            Description = LanguageResources.SetTemperatureDescription;
                            break;
                        case eSetTemperatureModes.Boost:
                            Title = LanguageResources.BoostTemperature;
                            Description = AllowChangeTemperature ? LanguageResources.SetBoostTemperatureDesc : LanguageResources.BoostTemperatureIslocked;
                            BoostDurationSubtitle = AllowChangeDuration ? LanguageResources.SelectHowLongYouWantToBoostFor : LanguageResources.BoostDurationIsLocked;
                            break;
                        case eSetTemperatureModes.Manual:
                            Title = LanguageResources.ManualTemperature;
                            Description = LanguageResources.SetTemperatureDescription;
                            break;
                        case eSetTemperatureModes.Eco:
                            Title = LanguageResources.EcoTemperature;
                            Description = LanguageResources.SetTemperatureDescription;
                            break;
                        case eSetTemperatureModes.MaximumSetpoint:
                            Title = LanguageResources.MaximumTemperature;
                            Description = LanguageResources.SetMaxSetpointTemperatureDesc;
                            break;
                        case eSetTemperatureModes.MinimumSetpoint:
                            Title = LanguageResources.MinimumTemperature;
                            Description = LanguageResources.SetMinimumTemperatureDesc;
                            break;
                        case eSetTemperatureModes.RoomTemperatureOffset:
                            Title = LanguageResources.RoomTemperatureOffset;
                            Description = LanguageResources.RoomTemperatureOffsetDesc;
                            break;
                        case eSetTemperatureModes.ManualChargePercentage:
                            Title = LanguageResources.ManualChargePercentage;
                            Description = LanguageResources.SetPercentageDescription;
                            break;   
                        case eSetTemperatureModes.HeatDemandOffset:
                            Title = LanguageResources.HeatDemandOffset;
                            Description = LanguageResources.HeatDemandOffsetDesc;
                            break;
                        default:
                            // Caught by the surrounding handler and logged, so an unknown mode
                            // leaves Title and Description unset instead of stopping navigation.
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged with the method and type names, and the page keeps whatever values were
                // read before the failure.
                Logger.LogException(ex, nameof(Initialize), GetType().ToString());
            }
        }

        /// <summary>
        /// Runs on every navigation to this page, including a return from another page, so a
        /// selectedDateTime passed back replaces the current date and time. All other parameters
        /// are read only in Initialize.
        /// </summary>
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            try
            {
                if (parameters.ContainsKey("selectedDateTime"))
                {
                    var dateTime = parameters.GetValue<DateTime>("selectedDateTime");

                    SelectedDate = dateTime.Date;
                    SelectedTime = dateTime.TimeOfDay;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(OnNavigatedTo), GetType().ToString());
            }
        }

        #endregion

        #region Public

        /// <summary>
        /// Used to compare the changed Entry
        /// </summary>
        /// <param name="newValue">New Value</param>
        public void CompareValuesEntry(double newValue)
        {
            try
            {
                // The typed number is in display units, so it is converted back to the stored unit
                // first; that way every check compares it with Value, Min and Max in one unit.
                var valueToCompare = ConvertDisplayedTempToGlobalUnit ?
                    App.TemperatureUnit == Common.Constants.ETemperatureUnit.Fahrenheit
                        ? TemperatureConversionHelper.ConvertToCelsius(newValue)
                        : newValue :newValue;

                // Accepts an entry inside [Min, Max] that either differs from Value by more than
                // 0.09 or equals it exactly. With Value 21.0, Min 5 and Max 30: 21.5 is accepted;
                // 21.05 differs by only 0.05, matches no branch and changes nothing; 35 goes to
                // the next branch.
                if ((Math.Abs(Value - valueToCompare) > 0.09 || (Value - valueToCompare) == 0) && (valueToCompare >= Min) && valueToCompare <= Max)
                {
                    Value = valueToCompare;
                    IsError = false;
                    DisplayValue = ConvertDisplayedTempToGlobalUnit ?
                        App.TemperatureUnit == Common.Constants.ETemperatureUnit.Fahrenheit
                            ? TemperatureConversionHelper.ConvertToFahrenheit(Value)
                            : Value : Value;
                }
                else if (Math.Abs(Value - valueToCompare) > 0.09 && valueToCompare > Max)
                {
                    Value = Max;
                    IsError = true;
                }
                else if (Math.Abs(Value - valueToCompare) > 0.09 && valueToCompare < Min)
                {
                    Value = Min;
                    IsError = true;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CompareValuesEntry), GetType().ToString());
            }
        }

        /// <summary>
        /// Used to compare the changed Slider
        /// </summary>
        public void CompareValuesSlider()
        {
            try
            {
                // Converts the slider's DisplayValue into the stored unit so it can be compared
                // with Value.
                var valueToCompare = ConvertDisplayedTempToGlobalUnit ?
                    App.TemperatureUnit == Common.Constants.ETemperatureUnit.Fahrenheit
                        ? TemperatureConversionHelper.ConvertToCelsius(DisplayValue)
                        : DisplayValue : DisplayValue;

                // When the converted slider position is more than 0.09 from Value, DisplayValue is
                // recomputed from Value and the error flag is cleared; smaller differences leave
                // both untouched.
                if (Math.Abs(Value - valueToCompare) > 0.09)
                {
                    DisplayValue = ConvertDisplayedTempToGlobalUnit ?
                        App.TemperatureUnit == Common.Constants.ETemperatureUnit.Fahrenheit
                            ? TemperatureConversionHelper.ConvertToFahrenheit(Value)
                            : Value : Value;
                    IsError = false;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(CompareValuesSlider), GetType().ToString());
            }
        }
        #endregion

        #region Command Handlers
        /// <summary>
        /// Navigate back..
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteGoBackCommand(object obj)
        {
            try
            {
                NavigationService.GoBackAsync();
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "ExecuteGoBackCommand", GetType().ToString());
            }
        }

        /// <summary>
        /// Save the value and navigate back
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSaveCommand(object obj) 
        {
            try
            {
                // The result is returned under the capitalised key "Value", unlike the other keys,
                // so the caller must read that exact name. Date and time are merged with seconds
                // set to 0, and SelectedDuration is cast back to ERunbackParamTime.
                var param = new NavigationParameters
                {
                    {"Value", Value},
                    {"setTemperatureMode", _setTemperatureMode},
                    {"selectedDateTime",
                        new DateTime(SelectedDate.Year,
                            SelectedDate.Month,
                            SelectedDate.Day,
                            SelectedTime.Hours,
                            SelectedTime.Minutes,
                            0)},
                    {"selectedDuration",
                        (ERunbackParamTime) SelectedDuration}
                };

                await NavigationService.GoBackAsync(param);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteSaveCommand), GetType().ToString());
            }
        }

        /// <summary>
        /// Navigate to time selector popup.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSelectTimeCommand(object obj)
        {
            Logger.LogEvent($@"User has pressed the select a time button. Time Picker Type: {ETimePickerType.OneTime}. Time to preselect: {SelectedTime} Is Quarter Hour: {false}");

            // CanNavigate stops a second dialog from opening while this navigation is awaited, and
            // the finally block turns it back on even if opening fails.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var timePicker = CommonDialogContentTypes.GetTimePicker();
                    // Preselects the page's current time in the picker.
                    timePicker.SelectedTime = SelectedTime;

                    // Cancel has no action, so closing with it leaves SelectedTime unchanged. Only
                    // OK copies the picker's time back, which also refreshes SelectedTimeString
                    // through the setter.
                    var dialogConfig = new CommonDialogConfig(timePicker)
                    {
                        Buttons = new System.Collections.Generic.List<DialogButton>
                        {
                            new DialogButton {ButtonText = LanguageResources.Cancel},
                            new DialogButton
                            {
                                ButtonText = LanguageResources.OKUppercase,
                                ButtonAction = () =>
                                {
                                    // Update changes
                                    SelectedTime = (TimeSpan) timePicker.SelectedTime;
                                    // The button expects an asynchronous action, but this update
                                    // is synchronous, so it returns an already completed task.
                                    return System.Threading.Tasks.Task.CompletedTask;
                                },
                                Style = (Style) (Application.Current.Resources["popupButtonLabelBlue"])
                            }
                        }
                    };

                    var param = new NavigationParameters {{"commonDialogConfig", dialogConfig}};
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectTimeCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Navigate to date selector popup.
        /// </summary>
        /// <param name="obj"></param>
        private async void ExecuteSelectDateCommand(object obj)
        {
            Logger.LogEvent($@"User has pressed the select a date button. Date to preselect: {SelectedDate}");

            // Same guard as the time picker: only one dialog navigation at a time, re-enabled in
            // the finally block.
            if (CanNavigate)
            {
                CanNavigate = false;
                try
                {
                    var datePickerContent = CommonDialogContentTypes.GetDatePicker();

                    var startDate = DateTime.Today;
                    var dateCollect = new ObservableCollection<DateTime>();
                    // Offers 255 consecutive days starting today. A preselected date before today,
                    // or 255 or more days ahead, is not in the list.
                    for (var i = 0; i < 255; i++)
                    {
                        // For the day matching SelectedDate, the SelectedDate value itself is
                        // added instead of a recomputed day, so the list holds the exact value the
                        // picker is told to select.
                        if (startDate.AddDays(i).Date != SelectedDate.Date)
                        {
                            dateCollect.Add(startDate.AddDays(i));
                        }
                        else
                        {
                            dateCollect.Add(SelectedDate);
                        }
                    }

                    datePickerContent.DateCollection = dateCollect;
                    datePickerContent.SelectedDate = SelectedDate;

                    var dialogConfig = new CommonDialogConfig(datePickerContent)
                    {
                        Buttons = new System.Collections.Generic.List<DialogButton>
                        {
                            new DialogButton {ButtonText = LanguageResources.Cancel},
                            new DialogButton
                            {
                                ButtonText = LanguageResources.OKUppercase,
                                Style = (Style) (Application.Current.Resources["popupButtonLabelBlue"]),
                                ButtonAction = () =>
                                {
                                    // Assigning SelectedDate also rewrites SelectedDateString
                                    // through its setter.
                                    SelectedDate = (DateTime) datePickerContent.SelectedDate;
                                    return System.Threading.Tasks.Task.CompletedTask;
                                }
                            }
                        }
                    };

                    var param = new NavigationParameters {{"commonDialogConfig", dialogConfig}};
                    await NavigationService.NavigateAsync("CommonDialog", param);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, nameof(ExecuteSelectDateCommand));
                }
                finally
                {
                    CanNavigate = true;
                }
            }
        }

        /// <summary>
        /// Update the selected boost duration
        /// </summary>
        /// <param name="obj"></param>
        private void ExecuteDurationSelectedCommand(object obj)
        {
            try
            {
                // The command parameter must convert to a short, such as the numeric value of an
                // ERunbackParamTime. A parameter that cannot be converted is logged and the
                // selection is left unchanged.
                var duration = Convert.ToInt16(obj);

                // Picking the duration that is already selected returns early, so nothing is
                // assigned.
                if (duration == SelectedDuration)
                {
                    return;
                }

                SelectedDuration = duration;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, nameof(ExecuteDurationSelectedCommand));
            }
        }
        #endregion
    }
}
