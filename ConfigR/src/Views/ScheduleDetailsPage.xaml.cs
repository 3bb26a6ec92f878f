/*
 * Shows a page whose period list turns a tap on a period into the view model's change-time
 * command.
 */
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
        // Prism sets the BindingContext after the constructor, so the view model is read when it is used.
        ScheduleDetailsPageViewModel ViewModel => (ScheduleDetailsPageViewModel)BindingContext;
        
        public ScheduleDetailsPage()
        {
            InitializeComponent();
            // Each cell's template comes from LoadDataTemplate, and the template is given this
            // page through parentValues.
            lstPeriods.ItemTemplate = new DataTemplate(new PeriodCellTemplate { parentValues = new object[] { this } }.LoadDataTemplate);
        }

        void LstPeriods_ItemSelected(System.Object sender, Xamarin.Forms.SelectedItemChangedEventArgs e)
        {
            if (e.SelectedItem is Period selectedPeriod)
            {
                // Clearing the selection lets the same period be tapped again; the ItemSelected
                // event this raises carries null and fails the Period match.
                lstPeriods.SelectedItem = null;
                // The period is passed as the command parameter.
                ViewModel.ChangeTimeCommand.Execute(selectedPeriod);
            }
        }
    }
}
