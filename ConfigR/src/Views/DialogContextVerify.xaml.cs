/*
 * Defines a popup dialog page whose layout comes from XAML that is compiled at build time.
 */
using System.Diagnostics.CodeAnalysis;
using Rg.Plugins.Popup.Animations;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DialogContextVerify : Controls.CustomPopupPage
    {
        public DialogContextVerify()
        {            
            // Builds the XAML-declared controls; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
