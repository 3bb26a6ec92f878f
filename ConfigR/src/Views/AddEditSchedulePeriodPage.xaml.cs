/*
 * Forwards changes from a text entry and a range slider to the bound view model, using the entry's
 * focus to pick which control the user is driving, so that each control's updates are not echoed
 * back as the other's. Both handlers log exceptions rather than letting them escape.
 */
using ConfigR.ViewModels;
using MobileControls.Common.Utils;
using Syncfusion.SfRangeSlider.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class AddEditSchedulePeriodPage : ContentPage
	{
		public AddEditSchedulePeriodPage ()
		{
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Subscribed after InitializeComponent, since the named controls are created there.
            TempEntry.TextChanged += Entry_OnTextChanged;
            RangeSlider.ValueChanging += RangeSliderOnValueChanging;
		}

        private void RangeSliderOnValueChanging(object sender, ValueEventArgs e)
        {
            try
            {
                var viewmodel = BindingContext as AddEditSchedulePeriodPageViewModel;
                // While the entry has focus, slider movement comes from typed text, so it is not
                // reported back as a slider change.
                if (viewmodel != null && !TempEntry.IsFocused)
                {
                    viewmodel.CompareValuesSlider();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, "RangeSliderOnValueChanging", typeof(AddEditSchedulePeriodPage).ToString());
            }
        }

        private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            var viewmodel = BindingContext as AddEditSchedulePeriodPageViewModel;
            if (viewmodel != null && TempEntry.IsFocused)
            {
                try
                {
                    double newValue = Convert.ToDouble(e.NewTextValue);
                    viewmodel.CompareValuesEntry(newValue);
                }
                catch (Exception exception)
                {
                    viewmodel.IsError = true;
                    Logger.LogException(exception, "Entry_OnTextChanged", typeof(AddEditSchedulePeriodPage).ToString());
                }
            }
        }
    }
}
