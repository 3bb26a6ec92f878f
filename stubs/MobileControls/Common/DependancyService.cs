// Stand-in for MobileControls.Common.DependancyService: the platform services the app resolves through
// Xamarin.Forms' DependencyService, with a toast that shows through Acr.UserDialogs' toast.
using System.Globalization;
using Acr.UserDialogs;
using MobileControls.Common.DependancyService;

[assembly: Xamarin.Forms.Dependency(typeof(ToastService))]

namespace MobileControls.Common.DependancyService
{
    public interface ILocalize
    {
        CultureInfo GetCurrentCultureInfo();
        void SetLocale(CultureInfo ci);
        string GetCountry();
        bool IsTwentyFourHourFormat();
    }

    public enum ToastDuration
    {
        Short,
        Long
    }

    public interface IToast
    {
        void ShowToast(string message, ToastDuration duration, string backgroundColorHex);
    }

    /// <summary>
    /// Shows the toast for Android's short (2 s) or long (3.5 s) duration; the background colour is not shown.
    /// </summary>
    public class ToastService : IToast
    {
        public void ShowToast(string message, ToastDuration duration, string backgroundColorHex)
        {
            var config = new ToastConfig(message);
            config.SetDuration(duration == ToastDuration.Long ? 3500 : 2000);
            UserDialogs.Instance.Toast(config);
        }
    }
}

namespace MobileControls.Common.DependancyService
{
    /// <summary>
    /// A platform language tag split into its language and locale parts ("en-US" or "en_US" gives "en" and "US").
    /// </summary>
    public class PlatformCulture
    {
        public PlatformCulture(string platformCultureString)
        {
            PlatformString = platformCultureString.Replace("_", "-");
            var dashIndex = PlatformString.IndexOf("-", System.StringComparison.Ordinal);
            LanguageCode = dashIndex > 0 ? PlatformString.Substring(0, dashIndex) : PlatformString;
            LocaleCode = dashIndex > 0 ? PlatformString.Substring(dashIndex + 1) : string.Empty;
        }

        public string PlatformString { get; }
        public string LanguageCode { get; }
        public string LocaleCode { get; }
    }
}
