/*
 * Bindable schedule period with a start time, end time and temperature, plus formatted strings for
 * display. Every set also raises change notification for the formatted property that depends on
 * it.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Validation;
using System;

namespace ConfigR.Model
{
    public class Period : ValidatableBase
    {
        private TimeSpan _endTime;
        private TimeSpan _startTime;
        private short _temperature;

        public TimeSpan StartTime
        {
            get => _startTime; set
            {
                SetProperty(ref _startTime, value, nameof(StartTime));
                RaisePropertyChanged(nameof(FormattedTime));
            }
        }

        public TimeSpan EndTime
        {
            get => _endTime; set
            {
                SetProperty(ref _endTime, value, nameof(EndTime));
                RaisePropertyChanged(nameof(FormattedTime));
            }
        }

        public short Temperature
        {
            get => _temperature; set
            {
                SetProperty(ref _temperature, value, nameof(Temperature));
                RaisePropertyChanged(nameof(FormattedTemperatureString));
            }
        }

        public string FormattedTemperatureString
        {
            // Appends a degree sign to the temperature, e.g. 21 becomes "21°".
            get { return string.Format("{0}{1}", Temperature, "°"); }
        }
        public string FormattedTime
        {
            get
            {
                var startTime = StartTime;
                var endTime = EndTime;
                // Uses only the hours and minutes components, zero-padded: 6:30 to 22:00 shows
                // "06:30 - 22:00". A full 24 hours shows as "00:00" because Hours excludes days.
                return string.Format("{0:00}:{1:00} - {2:00}:{3:00}", startTime.Hours, startTime.Minutes, endTime.Hours, endTime.Minutes);
            }
        }
    }
}
