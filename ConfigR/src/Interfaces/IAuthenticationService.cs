using System.Threading.Tasks;
using ConfigR.Model;
using Microsoft.Identity.Client;

namespace ConfigR.Interfaces
{
    /// <summary>
    /// Handles public client authentication flows
    /// </summary>
    public interface IAuthenticationService
    {
        /// <summary>
        /// When a user has already signed in once (lstIAccounts.Count > 0) then it acquires the token silently
        /// Otherwise acquires token interactively
        /// </summary>
        Task<UserContext> SignInAsync();

        /// <summary>
        /// Get's logged in user details.
        /// - forceRefresh: Forces a refresh of the access token. If false, the token cache will be used to retrieve the access token if not expired. 
        /// </summary>
        Task<UserContext> AcquireToken(bool withForceRefresh = false);

        /// <summary>
        /// Removes the MSAL users
        /// </summary>
        Task<UserContext> SignOutAsync();

        /// <summary>
        /// Each flow returns the user context after the interactive step.
        /// </summary>
        Task<UserContext> EditProfileAsync();

        /// <summary>
        /// Runs the password reset flow and returns the refreshed user context.
        /// </summary>
        Task<UserContext> ResetPasswordAsync();

        /// <summary>
        /// Runs the phone number reset flow; cloud side uses UpdatePhoneNumber.
        /// </summary>
        Task<UserContext> ResetPhoneNumberAsync();
    }
}
