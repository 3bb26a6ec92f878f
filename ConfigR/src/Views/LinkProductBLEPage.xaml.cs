/*
 * Hides the navigation bar and sends the hardware back button to the bound view model, closing or
 * stepping back depending on its current step.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LinkProductBLEPage : ContentPage
    {
        public LinkProductBLEPage()
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override bool OnBackButtonPressed()
        {
            var vm = BindingContext as ViewModels.LinkProductBLEViewModel;

            if (vm != null)
            {
                // On step 1 the flow closes; any later step runs the view model's back command.
                if (vm._step == 1)
                {
                    vm.CloseCommand.Execute(null);
                }
                else
                {
                    vm.BackCommand.Execute(null);
                }
            }

            // Returning true marks the press as handled, so the page is never popped by default,
            // even without the view model.
            return true;
        }
    }
}
