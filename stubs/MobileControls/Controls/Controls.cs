// Stand-in for the MobileControls views (MobileControls.Controls). Each is the Xamarin.Forms view it extends;
// the extra properties are for the platform renderers (rounded corners, no bounce, fixed font size, bold).
using Xamarin.Forms;

namespace MobileControls.Controls
{
    /// <summary>A stack layout whose corners a renderer rounds.</summary>
    public class RoundedCornerView : StackLayout
    {
    }

    /// <summary>A scroll view without the iOS bounce.</summary>
    public class ScrollViewNoBounce : ScrollView
    {
    }

    /// <summary>A label whose font size ignores the system font scale.</summary>
    public class StaticLabel : Label
    {
        public static readonly BindableProperty StaticSizeProperty =
            BindableProperty.Create(nameof(StaticSize), typeof(double), typeof(StaticLabel), 14d);

        public double StaticSize
        {
            get => (double)GetValue(StaticSizeProperty);
            set => SetValue(StaticSizeProperty, value);
        }
    }

    /// <summary>A label whose boldness can be bound (applied by the platform renderer).</summary>
    public class LabelWithBindableAttributes : Label
    {
        public static readonly BindableProperty IsBoldProperty =
            BindableProperty.Create(nameof(IsBold), typeof(bool), typeof(LabelWithBindableAttributes), false);

        public bool IsBold
        {
            get => (bool)GetValue(IsBoldProperty);
            set => SetValue(IsBoldProperty, value);
        }
    }
}
