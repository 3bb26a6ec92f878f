using ConfigR.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddProductScanPage : ContentPage
    {
        public AddProductScanPage()
        {
            // Named elements such as lblPin and lblApplianceId stay null until this runs.
            InitializeComponent();
        }
    }
}
