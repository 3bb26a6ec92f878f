// Stand-in for Nager.Country.Translation: country names in a given language, taken from the culture data
// of the runtime (ICU) instead of the package's own tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Nager.Country.Translation
{
    public interface ITranslationProvider
    {
        string GetCountryTranslatedName(string alpha3Code, CultureInfo culture);
    }

    public class TranslationProvider : ITranslationProvider
    {
        static readonly Lazy<Dictionary<string, string>> Alpha2ByAlpha3 = new Lazy<Dictionary<string, string>>(() =>
            CultureInfo.GetCultures(CultureTypes.SpecificCultures)
                .Select(c => new RegionInfo(c.Name))
                .GroupBy(r => r.ThreeLetterISORegionName)
                .ToDictionary(g => g.Key, g => g.First().TwoLetterISORegionName, StringComparer.OrdinalIgnoreCase));

        public string GetCountryTranslatedName(string alpha3Code, CultureInfo culture)
        {
            if (alpha3Code == null || !Alpha2ByAlpha3.Value.TryGetValue(alpha3Code, out string alpha2))
                throw new ArgumentException($"Unknown country code {alpha3Code}", nameof(alpha3Code));

            var uiCulture = CultureInfo.CurrentUICulture;
            try
            {
                // A culture's display name reads "<language> (<country>)" in the UI language, so the part in
                // brackets of "<culture's language>-<country>" is the country's name in that language.
                CultureInfo.CurrentUICulture = culture;
                string name = new CultureInfo(culture.TwoLetterISOLanguageName + "-" + alpha2).DisplayName;
                int open = name.IndexOf('('), close = name.LastIndexOf(')');
                if (open < 0 || close <= open)
                    throw new CultureNotFoundException(nameof(culture), culture.Name, "No country name in this language");
                return name.Substring(open + 1, close - open - 1);
            }
            finally
            {
                CultureInfo.CurrentUICulture = uiCulture;
            }
        }
    }
}
