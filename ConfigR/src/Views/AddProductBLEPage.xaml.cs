/*
 * Hides the navigation bar on this page and sends the hardware back button to the bound view
 * model's close command, so that command decides how the page is left.
 */
using ConfigR.ViewModels;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProductBLEPage : ContentPage
    {
        public AddProductBLEPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            if (BindingContext is AddProductBLEViewModel vm)
            {
                vm.CloseCommand.Execute(null);
            }

            // Returning true marks the press as handled, so Xamarin.Forms does not pop the page
            // even when the binding context is some other type.
            return true;
        }

        protected override void OnAppearing()
        {
            IReadOnlyList<Page> navStackList = Navigation.NavigationStack;
        }      
    }
}
