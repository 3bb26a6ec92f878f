/*
 * A Xamarin.Forms page with its navigation bar hidden that passes hardware back presses to its
 * bound view model's back command.
 */
using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleSettingsPage : ContentPage
    {
        public ScheduleSettingsPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (base.BindingContext is ScheduleSettingsPageViewModel pageViewModel)
            {
                pageViewModel.BackCommand.Execute(null);
            }
            // Returning true marks the press as handled, so the platform never pops the page
            // itself, even when no matching view model is bound.
            return true;
        }
    }
}
