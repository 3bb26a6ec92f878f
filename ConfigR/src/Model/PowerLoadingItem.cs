/*
 * Holds one selectable power rating in a list, with bindable selection and rating plus a display
 * string built from localized resources.
 */
using ConfigR.Resx;

namespace ConfigR.Model
{
    public class PowerLoadingItem : Prism.Mvvm.BindableBase
    {
        private bool _isSelected;
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        private int _rating;
		public int Rating
        {
            get => _rating;
            set => SetProperty(ref _rating, value);
        }

        public bool isDefault { get; set; }

        public string FriendlyRating
        {
            get
            {
                // A default rating gets the localized default label after the wattage unit. For
                // example, rating 1000 shows 1000, the unit, a dash and that label.
                if (isDefault)
                {
                    return $"{Rating}{LanguageResources.Wattage} - {LanguageResources.DefaultNominalValue}";
                }

                return $"{Rating}{LanguageResources.Wattage}";
            }
        } 
    }
}
