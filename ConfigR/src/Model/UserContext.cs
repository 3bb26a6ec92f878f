/*
 * Holds the identity and token details of the signed-in user. The setters are internal, so only
 * code in the same assembly can fill them.
 */
using Microsoft.Identity.Client;

namespace ConfigR.Model
{
    public class UserContext
    {
        public string Name { get; internal set; }

        public string UserIdentifier { get; internal set; }

        public bool IsLoggedOn { get; internal set; }

        public string GivenName { get; internal set; }
        public string FamilyName { get; internal set; }

        public string EMailAddress { get; internal set; }

        public string PhoneNumber { get; internal set; }

        public string AccessToken { get; internal set; }
        public AuthenticationResult AuthenticationResult { get; internal set; }
    }
}
