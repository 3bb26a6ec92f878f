/*
 * Values returned by the popup that adds or edits a schedule period: the chosen start and end
 * times, temperature and day, the period being edited, and the popup's mode.
 */
using MobileControls.Common.Validation;
using System;
using ConfigR.Common.Constants;

namespace ConfigR.Model
{
    public class AddEditSchedulePeriodPopupResult : ValidatableBase
    {
        public TimeSpan SelectedStartTime { get; set; }

        public TimeSpan SelectedEndTime { get; set; }

        public int SelectedTemperature { get; set; }

        public short SelectedDay { get; set; }

        public Period SelectedPeriod { get; set; }

        public SchedulePeriodTimePopupMode SchedulePeriodTimePopupMode { get; set; }
    }
}
