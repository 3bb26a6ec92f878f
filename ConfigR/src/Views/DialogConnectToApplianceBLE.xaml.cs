/*
 * Code-behind for a popup page built on CustomPopupPage, whose shown constructor only loads its
 * layout from XAML.
 */
using ConfigR.Controls;
using FFImageLoading.Transformations;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Extensions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Frame = Xamarin.Forms.Frame;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogConnectToApplianceBLE : CustomPopupPage
    {
        public DialogConnectToApplianceBLE()
        {
            // Builds the controls declared in the XAML; with XamlCompilation, markup errors show
            // up at build time.
            InitializeComponent();
        }       
    }
    
}
