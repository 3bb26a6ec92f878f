/*
 * Narrower client with IClient's timeout-based GET and both POST signatures, but no downloads and
 * no AuthenticationResult overload.
 */
using Microsoft.Identity.Client;
using System.Threading.Tasks;

namespace ConfigR.Interfaces
{
    public interface IGuestClient
    {
        Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false);

        Task<T> PostSecureAsync<T>(string apiUrl, string jstring);

        Task PostSecureAsyncNoRes(string apiUrl, string jstring);
    }
}
