// Stand-in for Syncfusion.SfPicker.XForms: SfPicker is a Xamarin.Forms Picker that shows each item's
// DisplayMemberPath property.
using Xamarin.Forms;

namespace Syncfusion.SfPicker.XForms
{
    public enum PickerMode { Default, Dialog }

    public class SfPicker : Picker
    {
        string _displayMemberPath;

        public string DisplayMemberPath
        {
            get => _displayMemberPath;
            set
            {
                _displayMemberPath = value;
                ItemDisplayBinding = string.IsNullOrEmpty(value) ? null : new Binding(value);
            }
        }

        /// <summary>
        /// These settings are only stored, while the Syncfusion picker uses them to size and lay
        /// out its view.
        /// </summary>
        public double PickerHeight { get; set; }
        public double PickerWidth { get; set; }
        public PickerMode PickerMode { get; set; }
        public Color SelectedItemTextColor { get; set; }
        public bool ShowColumnHeader { get; set; }
        public bool ShowFooter { get; set; }
        public bool ShowHeader { get; set; }
    }
}
