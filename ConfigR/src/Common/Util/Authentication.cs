using Akavache;
using ConfigR.Model;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace ConfigR.Common.Util
{
    /// <summary>
    /// The signed-in user and the chosen country, kept in the UserAccount cache. The country has its
    /// own key, so it survives sign-out, which only clears "CurrentUser". Neither getter returns
    /// null: an empty User (no Id) means nobody is signed in, an empty CountryListItem (no Name)
    /// means no country was chosen yet.
    /// </summary>
    public static class Authentication
    {
        private const string CurrentUserKey = "CurrentUser";
        private const string UserCountryKey = "UserCountry";

        public static async Task<User> GetUserFromCache()
        {
            var user = await BlobCache.UserAccount.GetObject<User>(CurrentUserKey).Catch(Observable.Return<User>(null));

            return user ?? new User();
        }

        public static async Task UpdateUserInCache(User user)
        {
            await BlobCache.UserAccount.InsertObject(CurrentUserKey, user);
        }

        /// <summary>
        /// Also sets App.UserCountry, the region code sent in the country header.
        /// </summary>
        public static async Task<CountryListItem> GetUserCountryFromCache()
        {
            var country = await BlobCache.UserAccount.GetObject<CountryListItem>(UserCountryKey).Catch(Observable.Return<CountryListItem>(null));

            country = country ?? new CountryListItem();
            App.UserCountry = country.Code ?? string.Empty;

            return country;
        }

        /// <summary>
        /// Also sets App.SocialLoginOnly, which picks the sign-in policy, for the new country.
        /// </summary>
        public static async Task UpdateUserCountryInCache(CountryListItem country)
        {
            await BlobCache.UserAccount.InsertObject(UserCountryKey, country);

            App.UserCountry = country?.Code ?? string.Empty;
            App.SocialLoginOnly = await IsUserCountrySocialOnlyLogin();
        }

        public static async Task<bool> IsUserCountrySocialOnlyLogin()
        {
            var country = await GetUserCountryFromCache();

            return !string.IsNullOrEmpty(country.Name) && Constants.Constants.COUNTRIES_WITH_SOCIAL_ONLY_LOGIN.Contains(country.Name);
        }
    }
}
