/*
 * Represents a heater in the user's toolkit, optionally linked to a wall controller, and derives
 * display values from it: the most recent added date, a short date label, and icon names chosen by
 * connection and link state. The connection flags are runtime state and are left out of JSON.
 */
using MobileControls.Common.Validation;
using Prism.Commands;
using Prism.Services;
using System;

namespace ConfigR.Model
{
    public class ToolkitAppliance : ValidatableBase
    {

        public string HeaterId { get; set; }
        public string HeaterFriendlyName { get; set; }
        public DateTime HeaterAddedDate { get; set; }

		public string WallControllerId { get; set; } 
		public string WallControllerFriendlyName { get; set; }
		public DateTime? WallControllerAddedDate { get; set; } 

        public bool Claimed { get; set; }

        public DateTime DisplayDate
        {
            get
            {
				var ret = HeaterAddedDate.ToLocalTime();
				// The later of the two added dates wins. The comparison uses the stored values
				// before they are converted to local time.
				if (WallControllerAddedDate.HasValue && WallControllerAddedDate.Value > HeaterAddedDate)
				{
					ret = WallControllerAddedDate.Value.ToLocalTime();
				}

				return ret;
            }
        }

        public string DisplayDateString
        {
            get 
            {
				var ret = HeaterAddedDate.ToLocalTime();
				if (WallControllerAddedDate.HasValue && WallControllerAddedDate.Value > HeaterAddedDate)
				{
					ret = WallControllerAddedDate.Value.ToLocalTime();
				}

                // Items added today show only the time in 24-hour form. Older items show the day
                // number and the abbreviated month name.
                if (ret.Date == DateTime.Today.Date)
                {
                    return ret.ToString("HH:mm");
                }

                return ret.Date.Day.ToString() + " " + ret.ToString("MMM");
            }
        }

		/// <summary>
		/// A null or empty WallControllerId means there is no link, the same test that ProductIcon
		/// uses.
		/// </summary>
		public bool LinkedToWallController => !string.IsNullOrEmpty(WallControllerId);

        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private bool _isProductConnected;
		[Newtonsoft.Json.JsonIgnore]
        public bool IsProductConnected
        {
            get => _isProductConnected;
            set => SetProperty(ref _isProductConnected, value);
        }

        public string ProductIcon
        {
            get
            {
                // Four icons cover connected and disconnected, each with and without a wall
                // controller link.
                if (IsProductConnected)
                {
                    return string.IsNullOrEmpty(WallControllerId) ? "ic_producton" : "ic_productlinkon";
                }

                return string.IsNullOrEmpty(WallControllerId) ? "ic_productoff" : "ic_productlinkoff";
            }
        }

        private bool _isWallControllerConnected;
		[Newtonsoft.Json.JsonIgnore]
        public bool IsWallControllerConnected
        {
            get => _isWallControllerConnected;
            set => SetProperty(ref _isWallControllerConnected, value);
        }

		public string WallControllerProductIcon
		{
			get
			{
				return IsWallControllerConnected ? "ic_peron" : "ic_peroff";
			}
		}

        public Appliance Heater { get; set; }
        public Appliance WallController { get; set; }
    }
}
