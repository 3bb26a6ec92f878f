/*
 * Holds app settings read from JSON, namely the environment overlay, the app-center config and the
 * API base URLs, plus a nested B2CSettings object. B2CSettings stores the authority host, tenant,
 * client id and scopes. It derives each authority URL afresh on every read: it joins a scheme
 * prefix, AuthorityName, a tfp segment, Tenant and a trailing slash, then appends a fixed policy
 * name.
 */
using Newtonsoft.Json;

namespace ConfigR.Configuration
{
    #region Configuration
    public class Configuration : IConfiguration
    {
        /// <summary>
        /// Marks this parameterless constructor for Newtonsoft.Json, which then fills the
        /// properties through their setters.
        /// </summary>
        [JsonConstructor]
        public Configuration() { }

        public string EnvironmentOverlay { get; set; }

        public string AppCenterConfig { get; set; }

        public string ApiBaseUrl { get; set; }

        public string GuestApiBaseUrl { get; set; }

        public B2CSettings B2CSettings { get; set; }
    }
    #endregion Configuration

    #region B2CSettings
    public class B2CSettings
    {
        public string AuthorityName { get; set; }
        public string Tenant { get; set; }
        public string ClientID { get; set; }
        public string[] Scopes { get; set; }

        public string AuthorityBase { get { return $"https://{AuthorityName}" + "/tfp/" + Tenant + "/"; } }
        /// <summary>
        /// Goes through PolicySignUpSignIn, which reads App.SocialLoginOnly on every access, so the
        /// result can change between calls without rebuilding the settings.
        /// </summary>
        public string Authority { get { return $"{AuthorityBase}{PolicySignUpSignIn}"; } }
        public string AuthorityEditProfile { get { return $"{AuthorityBase}" + PolicyEditProfile; } }
        public string AuthorityChangePhoneNumber { get { return $"{AuthorityBase}" + PolicyChangePhoneNumber; } }
        public string AuthorityPasswordReset { get { return $"{AuthorityBase}" + "B2C_1A_BrisaroToolkitPasswordReset"; } }

        //"B2C_1A_BrisaroToolkitSignupSignin" - Default Config
        //"B2C_1A_BrisaroToolkitSignupSignin_SocialOnly" For Social Media Only
        public string PolicySignUpSignIn { get { return App.SocialLoginOnly ? "B2C_1A_BrisaroToolkitSignupSignin_SocialOnly" : "B2C_1A_BrisaroToolkitSignupSignin"; } }
        public string PolicyEditProfile { get { return "B2C_1A_BrisaroToolkitEditProfile"; } }
        public string PolicyChangePhoneNumber { get { return "B2C_1A_BrisaroToolkitChangePhoneNumber"; } }

        public string IOSKeyChainGroup { get { return "com.microsoft.adalcache"; } }
    }
    #endregion B2CSettings
}
