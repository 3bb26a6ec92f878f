/*
 * Signs the user in and out against B2C with MSAL and turns each token result into a UserContext.
 * SignInAsync first tries a silent token for an account already in the cache and falls back to the
 * interactive flow. The edit-profile, password-reset and phone-number flows run that same
 * interactive flow against their own B2C authority. Each token obtained also sets the shared
 * App.AccountIsSocialLogin and App.IsMobileUser flags from the token's claims.
 */
using Akavache;
using ConfigR.Common.Util;
using ConfigR.Configuration;
using ConfigR.Interfaces;
using ConfigR.Model;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Extensibility;
using MobileControls.Common.Utils;
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace ConfigR.Services
{
    /// <summary>
    /// B2C sign-in through MSAL. Interactive flows use the platform's ICustomWebUi when one is
    /// registered, otherwise MSAL's own browser. The token cache is kept in the UserAccount cache,
    /// so a signed-in user stays signed in across restarts.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        /// <summary>
        /// Key of the serialized MSAL cache in the same store that holds the CurrentUser and
        /// UserCountry entries.
        /// </summary>
        private const string TokenCacheKey = "MsalTokenCache";

        private readonly B2CSettings _b2cSettings;
        private readonly IPublicClientApplication _publicClientApplication;

        public AuthenticationService(IConfiguration configuration)
        {
            _b2cSettings = configuration.B2CSettings;

            // The redirect URI is built from the client id as msal{id}://auth and has to match the
            // redirect registered for the app.
            _publicClientApplication = PublicClientApplicationBuilder.Create(_b2cSettings.ClientID)
                .WithB2CAuthority(_b2cSettings.Authority)
                .WithIosKeychainSecurityGroup(_b2cSettings.IOSKeyChainGroup)
                .WithRedirectUri($"msal{_b2cSettings.ClientID}://auth")
                .Build();

            // Before each cache access, the stored bytes are loaded; a missing key is caught and
            // yields null instead of an exception.
            _publicClientApplication.UserTokenCache.SetBeforeAccessAsync(async args =>
            {
                var data = await BlobCache.UserAccount.GetObject<byte[]>(TokenCacheKey).Catch(Observable.Return<byte[]>(null));
                args.TokenCache.DeserializeMsalV3(data);
            });
            _publicClientApplication.UserTokenCache.SetAfterAccessAsync(async args =>
            {
                // Writes back only when MSAL reports a change, so plain reads cause no store
                // write.
                if (args.HasStateChanged)
                {
                    await BlobCache.UserAccount.InsertObject(TokenCacheKey, args.TokenCache.SerializeMsalV3());
                }
            });
        }

        public async Task<UserContext> SignInAsync()
        {
            // Accounts are looked up under the sign-up/sign-in policy, so only accounts from that
            // user flow allow a silent attempt.
            var accounts = await _publicClientApplication.GetAccountsAsync(_b2cSettings.PolicySignUpSignIn);

            if (accounts.Any())
            {
                try
                {
                    return await AcquireToken();
                }
                catch (MsalUiRequiredException ex)
                {
                    // MsalUiRequiredException is logged and swallowed so the interactive flow
                    // below runs; any other exception from AcquireToken reaches the caller.
                    Logger.LogEvent($"Silent sign in not possible, signing in interactively: {ex.ErrorCode}", nameof(SignInAsync), typeof(AuthenticationService).ToString());
                }
            }

            return await AcquireTokenInteractive(_b2cSettings.Authority);
        }

        /// <summary>
        /// Silent only: throws MsalUiRequiredException when there is no signed-in account or its
        /// refresh token is no longer accepted.
        /// </summary>
        public async Task<UserContext> AcquireToken(bool withForceRefresh = false)
        {
            var accounts = await _publicClientApplication.GetAccountsAsync(_b2cSettings.PolicySignUpSignIn);

            // Passing withForceRefresh as true makes MSAL ignore the cached access token and
            // redeem the refresh token for a new one.
            var authResult = await _publicClientApplication.AcquireTokenSilent(_b2cSettings.Scopes, accounts.FirstOrDefault())
                .WithB2CAuthority(_b2cSettings.Authority)
                .WithForceRefresh(withForceRefresh)
                .ExecuteAsync();

            return UpdateUserInfo(authResult);
        }

        public async Task<UserContext> SignOutAsync()
        {
            // Every account is removed, whatever its policy; the after-access handler then saves
            // the emptied cache, so the sign-out lasts across restarts.
            var accounts = await _publicClientApplication.GetAccountsAsync();

            foreach (var account in accounts)
            {
                await _publicClientApplication.RemoveAsync(account);
            }

            return new UserContext { IsLoggedOn = false };
        }

        public async Task<UserContext> EditProfileAsync()
        {
            return await AcquireTokenInteractive(_b2cSettings.AuthorityEditProfile);
        }

        public async Task<UserContext> ResetPasswordAsync()
        {
            return await AcquireTokenInteractive(_b2cSettings.AuthorityPasswordReset);
        }

        public async Task<UserContext> ResetPhoneNumberAsync()
        {
            return await AcquireTokenInteractive(_b2cSettings.AuthorityChangePhoneNumber);
        }

        /// <summary>
        /// Runs the given policy in the browser. MSAL's errors for a missing browser become
        /// SystemBrowserNotAvailableException; every other error (cancel, B2C errors) passes
        /// through as MsalException.
        /// </summary>
        private async Task<UserContext> AcquireTokenInteractive(string authority)
        {
            var builder = _publicClientApplication.AcquireTokenInteractive(_b2cSettings.Scopes)
                .WithB2CAuthority(authority);

            // A registered ICustomWebUi takes priority; the parent activity or window is used only
            // when there is none, and with neither, MSAL runs with its defaults.
            var customWebUi = DependencyService.Get<ICustomWebUi>();
            if (customWebUi != null)
            {
                builder = builder.WithCustomWebUi(customWebUi);
            }
            else if (App.ParentActivityOrWindow != null)
            {
                builder = builder.WithParentActivityOrWindow(App.ParentActivityOrWindow);
            }

            try
            {
                return UpdateUserInfo(await builder.ExecuteAsync());
            }
            catch (MsalClientException ex) when (ex.ErrorCode == MsalError.LinuxXdgOpen || ex.ErrorCode == MsalError.WebviewUnavailable || ex.ErrorCode == MsalError.PlatformNotSupported)
            {
                // Only these three MsalClientException codes are mapped; every other client error
                // keeps its MSAL type.
                throw new SystemBrowserNotAvailableException(ex.Message);
            }
        }

        private static UserContext UpdateUserInfo(AuthenticationResult authResult)
        {
            // ClaimsPrincipal may be null, hence the null-conditional reads; a null principal
            // leaves both flags false and every claim field null.
            var claims = authResult.ClaimsPrincipal;

            // An "idp" claim names the external identity provider B2C signed in through, so its
            // presence marks a social account.
            App.AccountIsSocialLogin = claims?.FindFirst("idp") != null;
            App.IsMobileUser = claims?.FindFirst("phone_number") != null;

            // Each field copies one claim, e.g. the "emails" claim becomes EMailAddress, and any
            // claim that is absent leaves its field null.
            return new UserContext
            {
                AuthenticationResult = authResult,
                AccessToken = authResult.AccessToken,
                IsLoggedOn = true,
                UserIdentifier = claims?.FindFirst("oid")?.Value,
                Name = claims?.FindFirst("name")?.Value,
                GivenName = claims?.FindFirst("given_name")?.Value,
                FamilyName = claims?.FindFirst("family_name")?.Value,
                EMailAddress = claims?.FindFirst("emails")?.Value,
                PhoneNumber = claims?.FindFirst("phone_number")?.Value
            };
        }
    }
}
