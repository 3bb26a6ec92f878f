/*
 * Client contract for secure GET and POST calls with typed results, a POST without a result, and
 * file and zip downloads. One GET overload takes an MSAL AuthenticationResult instead of the
 * timeout, which otherwise defaults to 50000.
 */
using Microsoft.Identity.Client;
using System.Threading.Tasks;

namespace ConfigR.Interfaces
{
    public interface IClient
    {
        Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false);

        Task<T> PostSecureAsync<T>(string apiUrl, string jString);

        Task PostSecureAsyncNoRes(string apiUrl, string jString);

        Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false);

        Task<string> DownloadFile(string url);

        Task<byte[]> DownloadZip(string url);
    }
}
