using System;
using ConfigR.Model;
using ConfigR.Services;
using ConfigR.ViewModels;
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
            lstPeriods.ItemTemplate = new DataTemplate(new ai { parentValues = new object[] { this } }.LoadDataTemplate);
        }

        void LstPeriods_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Period selectedPeriod)
            {
                // Clearing the selection lets the same period be tapped again, since ItemSelected
                // fires only when the selection changes; this nested call raises the event again
                // with a null item, which the type test skips.
                lstPeriods.SelectedItem = null;
                (BindingContext as ScheduleDetailsPageViewModel)?.ChangeTimeCommand.Execute(selectedPeriod);
            }
        }
    }
}
