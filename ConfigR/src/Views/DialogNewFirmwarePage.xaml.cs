using ConfigR.Controls;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    /// <summary>
    /// Page to display a firmware update dialog prompt.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogNewFirmwarePage : CustomPopupPage
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DialogNewFirmwarePage()
        {
            // Builds the XAML tree; the bindings to Appliance and ButtonTappedCommand resolve
            // against whatever BindingContext is set later.
            InitializeComponent();
        }
    }
}
