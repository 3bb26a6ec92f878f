/*
 * Code-behind for a temperature page whose text entry and range slider both report changes to a
 * SetTemperaturePageViewModel. Entry focus decides which control is driving: slider moves are
 * forwarded only while the entry is unfocused, and typed text only while it is focused. Starting a
 * slider drag removes the entry's focus to hand control to the slider. The hardware back button is
 * routed to the view model's command.
 */
using System;
using System.Globalization;
using ConfigR.ViewModels;
using MobileControls.Common.Utils;
using Syncfusion.SfRangeSlider.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SetTemperaturePage : ContentPage
    {
        public SetTemperaturePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);

            TempEntry.TextChanged += Entry_OnTextChanged;
            RangeSlider.ValueChanging += RangeSliderOnValueChanging;
            RangeSlider.DragStarted += RangeSlider_DragStarted;

        }

        /// <summary>
        /// Returning true consumes the back press, so navigation happens only through
        /// GoBackCommand; with any other binding context, back does nothing.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is SetTemperaturePageViewModel vm)
            {
                vm.GoBackCommand.Execute(null);
            }
            return true;
        }
        private void RangeSlider_DragStarted(object sender, DragThumbEventArgs e)
        {
            try
            {
                // Unfocusing lets RangeSliderOnValueChanging forward the drag, because it skips
                // every change while the entry has focus.
                if (TempEntry.IsFocused)
                    TempEntry.Unfocus();
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, nameof(RangeSlider_DragStarted), GetType().ToString());
            }

        }

        private void RangeSliderOnValueChanging(object sender, ValueEventArgs e)
        {
            try
            {
                if (this.BindingContext is SetTemperaturePageViewModel vm && !TempEntry.IsFocused)
                {
                    vm.CompareValuesSlider();
                }
            }
            catch (Exception exception)
            {
                Logger.LogException(exception, nameof(RangeSliderOnValueChanging), GetType().ToString());
            }

        }

        private void Entry_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text changes arriving while the entry lacks focus are ignored.
            if (this.BindingContext is SetTemperaturePageViewModel vm && TempEntry.IsFocused)
            {
                try
                {
                    // Parsing uses the current culture, so "21,5" reads as 21.5 where comma is the
                    // decimal separator; empty or non-numeric text throws and sets IsError.
                    double value = Convert.ToDouble(e.NewTextValue,CultureInfo.CurrentCulture);
                    vm.CompareValuesEntry(value);
                }
                catch (Exception exception)
                {
                    vm.IsError = true;
                    Logger.LogException(exception, nameof(Entry_OnTextChanged), GetType().ToString());
                }

            }

        }
    }
}
