using System;
using ConfigR.DataObjects;
using ConfigR.Services;
using ConfigR.ViewModels;
using ConfigR.Views.Popups;
using Prism.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScheduleDetailsPage : ContentPage
    {
        readonly ScheduleDetailsPageViewModel ViewModel;
        
        public ScheduleDetailsPage()
        {
            InitializeComponent();
            // BindingContext is set by InitializeComponent, so this cast must follow it.
            ViewModel = (ScheduleDetailsPageViewModel)BindingContext;
        }

        async void LstPeriods_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is ScheduleBlock selectedSchedule)
            {
                // Clearing the selection lets the same period be tapped again, since ItemSelected
                // fires only when the selection changes; this nested call raises the event again
                // with a null item, which the type test skips.
                lstPeriods.SelectedItem = null;
                _ = await ViewModel.NavigationService.NavigateAsync(nameof(SchedulePeriodAppSelectionPage), new NavigationParameters { { Constants.ScheduleDetailsParamName, selectedSchedule.Uid } });
            }
        }
    }
}
