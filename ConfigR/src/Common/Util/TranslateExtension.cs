using System;
using System.Globalization;
using ConfigR.Resx;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ConfigR.Common.Util
{
    /// <summary>
    /// XAML markup extension {Translate Key}: returns the LanguageResources string for the key in
    /// the current LanguageResources culture. A missing key shows the key itself, so the screen
    /// still says something. The service provider is not used and may be null (code-built pages
    /// call ProvideValue(null)).
    /// </summary>
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            if (string.IsNullOrEmpty(Text))
            {
                return string.Empty;
            }

            CultureInfo culture = LanguageResources.Culture ?? CultureInfo.CurrentUICulture;
            return LanguageResources.ResourceManager.GetString(Text, culture) ?? Text;
        }
    }
}
