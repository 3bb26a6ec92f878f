/*
 * Builds the page from its compiled XAML layout, then hides the navigation bar.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DiagnosticReportPage : ContentPage
    {
        public DiagnosticReportPage()
        {
            InitializeComponent();
            // Only a hosting NavigationPage reads this setting; otherwise it has no visible
            // effect.
            NavigationPage.SetHasNavigationBar(this, false);
        }
    }
}
