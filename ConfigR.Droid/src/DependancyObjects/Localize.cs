/*
 * Supplies the Android locale to shared code: the country code, the 24-hour clock setting and a
 * .NET CultureInfo limited to German, Polish or English. SetLocale applies a chosen culture to the
 * calling thread only. If the platform cannot be read, the methods fall back to an empty country,
 * a 24-hour clock or English.
 */
using MobileControls.Common.DependancyService;
using System.Globalization;
using System.Threading;
using Android.App;
using Android.Content.Res;
using Java.Util;
using System;
using MobileControls.Common.Utils;

namespace ConfigR.Droid.DependancyObjects
{
    /// <summary>
    /// Localize class
    /// </summary>
    public class Localize :  ILocalize
    {
        /// <summary>
        /// gets current country
        /// </summary>
        public string GetCountry()
        {
            try
            {
                return Java.Util.Locale.Default.Country;
            }
            catch
            {
                return string.Empty;
            }
        }
        /// <summary>
        /// gets if time format is in 24 hours
        /// </summary>
        public bool IsTwentyFourHourFormat()
        {
            try
            {
                return Android.Text.Format.DateFormat.Is24HourFormat(Application.Context);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// sets the culture
        /// </summary>
        public void SetLocale(CultureInfo ci)
        {
            // Only the calling thread's cultures change; other threads keep theirs.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
            System.Console.WriteLine("CurrentCulture set: " + ci.Name);
        }

        /// <summary>
        /// returns the current culture.
        /// </summary>
        /// <returns>The current culture info.</returns>
        public CultureInfo GetCurrentCultureInfo()
        {
            var netLanguage = "en";
            Locale androidLocale = Java.Util.Locale.Default;
            // Java locale strings use underscores, such as "pl_PL", so they are turned into the
            // hyphenated form .NET expects before mapping; the "en" assigned above is always
            // overwritten here.
            netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            CultureInfo ci=null; 
            try
            {
               ci = new CultureInfo(netLanguage);
               
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(netLanguage + " couldn't be set, using 'en' (" + ex.Message + ")");
                
                // This fallback is used if CultureInfo rejects the mapped name.
                ci = new CultureInfo("en");
                
            }
            return ci;
        }
        private string AndroidToDotnetLanguage(string androidLanguage)
        {
            System.Console.WriteLine("Android Language:" + androidLanguage);
            string netLanguage;
            PlatformCulture platCulture = new PlatformCulture(androidLanguage);
            string netLanguage1 = platCulture.LanguageCode;
            // Only de, pl and en pass through; any other language code, for example "fr", becomes
            // "en".
            if (netLanguage1 == "de" || netLanguage1 == "pl" || netLanguage1 == "en")
            {
                netLanguage = platCulture.LanguageCode;
            }
            else
            {
                netLanguage = "en";
            }

            System.Console.WriteLine(".NET Language/Locale:" + netLanguage);
            return netLanguage;
        }
    }
}
