// Stand-in for Microsoft.Identity.B2C.RestAPI's TokenHelper: reads the claims of a JWT id token.
using System;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Microsoft.Identity.B2C.RestAPI
{
    public static class TokenHelper
    {
        /// <summary>The token's payload (its second, base64url part) as a JSON object of claims.</summary>
        public static JObject ParseIdToken(string idToken)
        {
            string payload = idToken.Split('.')[1].Replace('-', '+').Replace('_', '/');
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            return JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(payload)));
        }
    }
}
