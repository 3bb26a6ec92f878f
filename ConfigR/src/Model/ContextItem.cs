/*
 * One bindable entry in a context item list, identified by an eDialogItems value. By default it is
 * enabled, shows its icon, is fully opaque, has empty text and icon, and uses black text. Each
 * visual property goes through SetProperty, so bound views update.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Validation;
using Xamarin.Forms;

namespace ConfigR.Model
{
    public class ContextItem : ValidatableBase
    {
        private string _icon = string.Empty;
        private bool _isEnabled = true;
        private bool _isIconVisible = true;
        private double _opacity = 1;
        private string _text = string.Empty;
        private Color _textColor = Color.FromHex("#000000");
        public eDialogItems Id { get; set; }
        public Color TextColor { get => _textColor; set => SetProperty(ref _textColor, value, nameof(TextColor)); }
        public bool IsEnabled { get => _isEnabled; set => SetProperty(ref _isEnabled, value, nameof(IsEnabled)); }
        public string Icon { get => _icon; set => SetProperty(ref _icon, value, nameof(Icon)); }
        public bool IsIconVisible { get => _isIconVisible; set => SetProperty(ref _isIconVisible, value, nameof(IsIconVisible)); }
        public string Text { get => _text; set => SetProperty(ref _text, value, nameof(Text)); }
        public double Opacity { get => _opacity; set => SetProperty(ref _opacity, value, nameof(Opacity)); }
        /// <summary>
        /// AdditionalInfo and ReturnContextItemObject are plain properties that raise no change
        /// notification.
        /// </summary>
        public object AdditionalInfo { get; set; }

        public bool ReturnContextItemObject { get; set; }
    }
}
