/*
 * Runs the page for typing an appliance ID and security code, with the navigation bar hidden. Each
 * entry shows its image only while it has focus, and a tap clears that entry after focusing it.
 * The hardware back button is routed to the view model's close command instead of normal
 * navigation.
 */
using System;
using Xamarin.Essentials;
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProductManualPage : ContentPage
    {
        public AddProductManualPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);

            // Focused and Unfocused share one handler per entry; FocusEventArgs.IsFocused tells
            // them apart.
            this.txtApplianceId.Focused += txtApplianceId_OnFocusChanged;
            this.txtSecurityCode.Focused += txtSecurityCode_OnFocusChanged;
            this.txtApplianceId.Unfocused += txtApplianceId_OnFocusChanged;
            this.txtSecurityCode.Unfocused += txtSecurityCode_OnFocusChanged;
        }

        protected override bool OnBackButtonPressed()
        {
            // If BindingContext is any other type, the cast gives null and nothing runs, yet back
            // is still consumed.
            AddProductVerifyPageViewModel viewModel = BindingContext as AddProductVerifyPageViewModel;
            if (viewModel != null)
            {
                viewModel.CloseCommand.Execute(null);
            }

            // Returning true blocks the default back navigation.
            return true;
        }

        private void txtApplianceId_OnFocusChanged(object sender, FocusEventArgs e)
        {
            this.ApplianceIdImage.IsVisible = e.IsFocused;
        }

        private void txtSecurityCode_OnFocusChanged(object sender, FocusEventArgs e)
        {
            this.SecurityCodeImage.IsVisible = e.IsFocused;
        }

        private void ClearApplianceId_Tapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Focus comes before clearing so the emptied entry keeps input focus; any
                    // exception here is swallowed.
                    this.txtApplianceId.Focus();
                    this.txtApplianceId.Text = string.Empty;
                }
                catch { }
            });
        }

        private void ClearSecurityCode_Tapped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    this.txtSecurityCode.Focus();
                    this.txtSecurityCode.Text = string.Empty;
                }
                catch { }
            });
        }
    }
}
