/*
 * Code-behind for a content page whose XAML is compiled at build time; it only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProductModePage : ContentPage
    {
        public ProductModePage()
        {
            // Builds the page's XAML controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
