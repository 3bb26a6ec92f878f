using Xamarin.Forms;

namespace ConfigR.Common.Effects
{
    /// <summary>
    /// Pads a layout by the device's safe-area insets (notch, status bar). The work is done by a
    /// platform effect exported as "ConfigR.SafeAreaPaddingEffect"; where the platform has none,
    /// the effect does nothing.
    /// </summary>
    public class SafeAreaPaddingEffect : RoutingEffect
    {
        public SafeAreaPaddingEffect() : base("ConfigR.SafeAreaPaddingEffect")
        {
        }
    }

    /// <summary>
    /// As SafeAreaPaddingEffect, for the bottom inset only (home indicator, navigation bar).
    /// </summary>
    public class SafeAreaPaddingBottomEffect : RoutingEffect
    {
        public SafeAreaPaddingBottomEffect() : base("ConfigR.SafeAreaPaddingBottomEffect")
        {
        }
    }
}
