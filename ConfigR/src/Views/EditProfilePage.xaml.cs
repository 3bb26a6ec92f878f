/*
 * Code-behind for a name-editing page. It hides the navigation bar and shows each name field's
 * image only while that field has focus. The hardware back button goes to the view model's
 * command, and tapping a clear control empties its field.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ConfigR.ViewModels;
using System;

namespace ConfigR.Views
{
    /// <summary>
    ///     Page to edit profile
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditProfilePage
    {
        public EditProfilePage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            // One handler serves both Focused and Unfocused, since e.IsFocused tells which event
            // occurred.
            txtFirstName.Focused += txtFirstName_OnFocusChanged;
            txtLastName.Focused += txtLastName_OnFocusChanged;
            txtFirstName.Unfocused += txtFirstName_OnFocusChanged;
            txtLastName.Unfocused += txtLastName_OnFocusChanged;
        }
       
        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is EditProfilePageViewModel viewModel)
            {
                viewModel.NavigateBackToSettingsCommand.Execute(null);
            }
            // Returning true always cancels the default back navigation, so with any other binding
            // context the button does nothing.
            return true;
        }

        private void txtFirstName_OnFocusChanged(object sender, FocusEventArgs e)
        {
            FirstNameImage.IsVisible = e.IsFocused;
        }

        private void txtLastName_OnFocusChanged(object sender, FocusEventArgs e)
        {
            LastNameImage.IsVisible = e.IsFocused;
        }

        private void ClearFirstName_Tapped(object sender, EventArgs e)
        {
            // Queued onto the UI thread; any exception from focusing or clearing is swallowed.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    // Focusing first raises Focused, which shows FirstNameImage.
                    txtFirstName.Focus();
                    txtFirstName.Text = string.Empty;
                }
                catch
                {
                    // Ignore it
                }
            });
        }

        private void ClearLastName_Tapped(object sender, EventArgs e)
        {
            // Same steps as the first-name clear, applied to the last-name field.
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    txtLastName.Focus();
                    txtLastName.Text = string.Empty;
                }
                catch
                {
                    // Ignore it
                }
            });
        }
    }
}
