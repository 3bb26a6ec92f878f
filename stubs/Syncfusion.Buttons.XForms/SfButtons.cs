// Stand-in for Syncfusion.Buttons.XForms: SfButton and SfCheckBox are the Xamarin.Forms Button and CheckBox.
using Xamarin.Forms;

namespace Syncfusion.XForms.Buttons
{
    public class SfButton : Button
    {
    }

    public class SfCheckBox : CheckBox
    {
        public Color CheckedColor { get => Color; set => Color = value; }
    }
}
