/*
 * Code-behind for a page whose XAML is compiled at build time; the constructor loads that markup
 * and hides the navigation bar.
 */
using System.Runtime.CompilerServices;
using Syncfusion.XForms.Buttons;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SuccessPage
    {
        public SuccessPage()
        {
            InitializeComponent();
            // The bar is hidden only while this page sits inside a NavigationPage.
            NavigationPage.SetHasNavigationBar(this, false);
        }

        protected override void OnAppearing()
        {
            var stack = Navigation.NavigationStack;
        }
    }
}
