/*
 * Settings for a dialog: title and detail text, an optional image, up to two buttons, an external
 * or internal link, a result string and an integer tag. Unless changed, detail and link text are
 * centered and tapping the background closes the dialog. Both buttons start hidden and not bold,
 * with the same default hex color.
 */
using Xamarin.Forms;

namespace ConfigR.Model
{
    public class DialogMessage
    {
        public string Title { get; set; }
        public string Detail { get; set; }
        public TextAlignment DetailAlignment { get; set; } = TextAlignment.Center;
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public bool HasExternalLink { get; set; }
        public string ExternalLinkText { get; set; }
        public string ExternalLinkValue { get; set; }
        public string ImageSource { get; set; }
        public bool Button1Visible { get; set; }
        public bool Button2Visible { get; set; }
        public string Button1Text { get; set; }
        public string Button2Text { get; set; }
        public string Button1TextColor { get; set; } = "#FF70717D";
        public bool Button1IsBold { get; set; } = false;
        public string Button2TextColor { get; set; } = "#FF70717D";
        public bool Button2IsBold { get; set; } = false;
        public string Result { get; set; }

        public bool HasInternalLink { get; set; } = false;
        public string InternalLinkText { get; set; }
        public TextAlignment HyperlinkAlignment { get; set; } = TextAlignment.Center;
        public string InternalLinkValue { get; set; }
        public int Tag { get; set; }
    }
}
