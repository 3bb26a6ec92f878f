/*
 * Sends authenticated JSON requests to the configured API and downloads files, turning HTTP
 * failures into typed exceptions. Each authenticated call first gets a token through
 * GetAuthenticationResult, which retries the authentication service. It then builds a fresh
 * HttpClient, adds the bearer token and device headers in AddDefaultHeaders, sends the request to
 * ApiBaseUrl plus the relative path, and deserializes the JSON body with Json.NET. Status codes
 * 410, 403 and 504 map to their own exception types, and other failing codes map to a plain
 * Exception carrying the reason phrase. Transport errors become NoInternetException, and a missing
 * token becomes TokenFetchException.
 */
using ConfigR.Common.Util;
using ConfigR.Configuration;
using ConfigR.Interfaces;
using ConfigR.Model;
using MobileControls.Common.Utils;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Microsoft.Identity.Client;

namespace ConfigR.Services
{
    /// <summary>
    /// Implements IClient and keeps no per-request state: each method creates and disposes its own
    /// HttpClient, and the two injected services are the only shared state.
    /// </summary>
    public class Client : IClient
    {
        /// <summary>
        /// Source of user tokens. Only GetAuthenticationResult calls it; the request methods reach
        /// it through that method.
        /// </summary>
        private readonly IAuthenticationService _authenticationService;
        /// <summary>
        /// Supplies ApiBaseUrl, which is joined to each relative apiUrl by plain string
        /// concatenation, so either the base or the path must carry the separating slash.
        /// </summary>
        private readonly IConfiguration _configuration;

        public Client(IConfiguration configuration, IAuthenticationService authenticationService)
        {
            _configuration = configuration;
            _authenticationService = authenticationService;
        }


        /// <summary>
        /// Fetches apiUrl with GET and deserializes the response body as T. The timeout is in
        /// milliseconds, so the default 50000 allows 50 seconds before the request is cancelled.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
            try
            {
                AuthenticationResult ar = null;
                // Token errors are logged and swallowed here, so a failed acquisition falls
                // through to the TokenFetchException below rather than surfacing the
                // authentication service's own exception.
                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "GetSecureAsync", typeof(Client).ToString());
                }

                // A null result skips the request entirely, whether it came from a swallowed
                // exception or from the service returning no user context.
                if (ar != null)
                {
                    // A new client per call means the default headers added below never pile up
                    // across requests; the client and the request are disposed when the call ends.
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) })
                    {
                        using (var request = new HttpRequestMessage(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl))
                        {
                            // Headers go on DefaultRequestHeaders, which HttpClient merges into
                            // the request when it is sent, so this must run before SendAsync.
                            await AddDefaultHeaders(client, ar);

                            using (var response = await client.SendAsync(request))
                            {
                                // Only non-2xx codes reach the switch: a 410 becomes
                                // ItemNoLongerExistsException, while a 500 becomes a plain
                                // Exception with the reason phrase. These are thrown inside the
                                // outer try, pass through the general catch and are rethrown
                                // unchanged.
                                if (!response.IsSuccessStatusCode)
                                {
                                    switch (response.StatusCode)
                                    {
                                        case HttpStatusCode.Gone:
                                            throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                        case HttpStatusCode.Forbidden:
                                            throw new NoAccessException(response.ReasonPhrase);
                                        case HttpStatusCode.GatewayTimeout:
                                            throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                        default:
                                            throw new Exception(response.ReasonPhrase);
                                    }
                                }

                                // The whole body is read as one string and handed to Json.NET; a
                                // body that does not fit T throws from the deserializer and
                                // propagates through the general catch.
                                var result = await response.Content.ReadAsStringAsync();
                                return JsonConvert.DeserializeObject<T>(result);
                            }
                        }
                    }
                }

                // Reached only when no token was obtained, because every successful path returns
                // from inside the using blocks and every failing status throws there.
                throw new TokenFetchException("Not Able to acquire token - Ask user to login");
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Only WebException and HttpRequestException are translated. An HttpClient timeout
                // surfaces as TaskCanceledException and goes to the general catch instead.
                throw new NoInternetException("Web exception - Could not contact API - No Internet: " + ex.Message);
            }
            catch (Exception ex)
            {
                // The message is written to the console before a bare throw, which keeps the
                // original stack trace.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Posts jString as a UTF-8 JSON body and deserializes the reply as T, with a fixed
        /// 50-second timeout; the token, header, status and exception handling match the GET above.
        /// </summary>
        public async Task<T> PostSecureAsync<T>(string apiUrl, string jString)
        {
            try
            {
                AuthenticationResult ar = null;
                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PostSecureAsync", typeof(Client).ToString());
                }

                if (ar != null)
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                    {
                        await AddDefaultHeaders(client, ar);

                        // jString is sent verbatim, so callers must serialize it themselves; the
                        // content type is application/json with a utf-8 charset.
                        var content = new StringContent(jString, Encoding.UTF8, "application/json");

                        using (var response = await client.PostAsync(_configuration.ApiBaseUrl + apiUrl, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone:
                                        throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case HttpStatusCode.Forbidden:
                                        throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout:
                                        throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                    default:
                                        throw new Exception(response.ReasonPhrase);
                                }
                            }

                            var result = await response.Content.ReadAsStringAsync();
                            return JsonConvert.DeserializeObject<T>(result);
                        }
                    }
                }

                throw new TokenFetchException("Not Able to acquire token - Ask user to login");
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Here the transport error's message is replaced by fixed text, unlike in the
                // first GET, which appends it.
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Works like PostSecureAsync, but never reads the reply, so any 2xx status counts as
        /// success whatever the body holds.
        /// </summary>
        public async Task PostSecureAsyncNoRes(string apiUrl, string jString)
        {
            try
            {
                AuthenticationResult ar = null;
                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PostSecureAsyncNoRes", typeof(Client).ToString());
                }

                if (ar != null)
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                    {
                        await AddDefaultHeaders(client, ar);

                        var content = new StringContent(jString, Encoding.UTF8, "application/json");

                        using (var response = await client.PostAsync(_configuration.ApiBaseUrl + apiUrl, content))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone:
                                        throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case HttpStatusCode.Forbidden:
                                        throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout:
                                        throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                    default:
                                        throw new Exception(response.ReasonPhrase);
                                }
                            }

                            // The body is discarded, and leaving the using block disposes the
                            // response.
                            return;
                        }
                    }
                }

                throw new TokenFetchException("Not Able to acquire token - Ask user to login");
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// For callers that already hold an AuthenticationResult. It skips GetAuthenticationResult
        /// and its retries, so a null ar goes straight to TokenFetchException, and the timeout is
        /// fixed at 50 seconds.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, AuthenticationResult ar, bool forceRefreshToken = false)
        {
            try
            {
                if (ar != null)
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                    {
                        using (var request = new HttpRequestMessage(HttpMethod.Get, _configuration.ApiBaseUrl + apiUrl))
                        {
                            await AddDefaultHeaders(client, ar);

                            using (var response = await client.SendAsync(request))
                            {
                                if (!response.IsSuccessStatusCode)
                                {
                                    switch (response.StatusCode)
                                    {
                                        case HttpStatusCode.Gone:
                                            throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                        case HttpStatusCode.Forbidden:
                                            throw new NoAccessException(response.ReasonPhrase);
                                        case HttpStatusCode.GatewayTimeout:
                                            throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                        default:
                                            throw new Exception(response.ReasonPhrase);
                                    }
                                }

                                var result = await response.Content.ReadAsStringAsync();
                                return JsonConvert.DeserializeObject<T>(result);
                            }
                        }
                    }
                }

                throw new TokenFetchException("Not Able to acquire token - Ask user to login");
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception)
            {
                throw;
            }
        }
     
        /// <summary>
        /// Fetches an absolute url with no token or default headers and returns the body as a
        /// string. Only status 200 counts as success, so a 204 or another 2xx code throws;
        /// transport errors are rethrown as they are, not as NoInternetException.
        /// </summary>
        public async Task<string> DownloadFile(string url)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    using (var response = await client.GetAsync(url))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var s = await response.Content.ReadAsStringAsync();
                            return s;
                        }
                        else
                        {
                            throw new Exception(response.ReasonPhrase);    
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the same rules as DownloadFile but returns the raw bytes, so binary content such
        /// as an archive passes through without text decoding.
        /// </summary>
        public async Task<byte[]> DownloadZip(string url)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    using (var response = await client.GetAsync(url))
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            var zipFile = await response.Content.ReadAsByteArrayAsync();
                            return zipFile;
                        }
                        else
                        {
                            throw new Exception(response.ReasonPhrase);
                        }
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Calls AcquireToken(false) up to retry + 1 times. With the default 2, the loop runs for x
        /// = 0, 1 and 2, giving three attempts; with 0 it makes one attempt, and a negative value
        /// skips the loop and returns null.
        /// </summary>
        public async Task<AuthenticationResult> GetAuthenticationResult(int retry = 2)
        {
            try
            {
                AuthenticationResult result = null;

                for (int x = 0; x <= retry; x++)
                {
                    try
                    {
                        UserContext userContext = await _authenticationService.AcquireToken(false);
                        // A null user context is not an error here: result becomes null, and the
                        // callers then treat it as having no token.
                        result = userContext?.AuthenticationResult;
                        // The first call that does not throw ends the loop, even if it yielded no
                        // result.
                        break;
                    }
                    catch
                    {
                        // Earlier failures are swallowed so the next attempt runs at once, with no
                        // delay; the last failure is rethrown with its original stack trace.
                        if (x >= retry)
                        {
                            throw;
                        }
                    }
                }

                return result;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sends DELETE and returns true on any 2xx status; every failure throws, so the method
        /// never returns false.
        /// </summary>
        public async Task<bool> DeleteSecureAsync(string apiUrl, bool forceRefreshToken = false)
        {
            try
            {
                AuthenticationResult ar = null;
                try
                {
                    ar = await GetAuthenticationResult();
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "PostSecureAsyncNoRes", typeof(Client).ToString());
                }

                if (ar != null)
                {
                    using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                    {
                        await AddDefaultHeaders(client, ar);

                        using (var response = await client.DeleteAsync(_configuration.ApiBaseUrl + apiUrl))
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                switch (response.StatusCode)
                                {
                                    case HttpStatusCode.Gone:
                                        throw new ItemNoLongerExistsException(response.ReasonPhrase);
                                    case HttpStatusCode.Forbidden:
                                        throw new NoAccessException(response.ReasonPhrase);
                                    case HttpStatusCode.GatewayTimeout:
                                        throw new DeviceDidNotReplyException(response.ReasonPhrase);
                                    default:
                                        throw new Exception(response.ReasonPhrase);
                                }
                            }

                            return true;
                        }
                    }
                }

                throw new TokenFetchException("Not Able to acquire token - Ask user to login");
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the bearer token plus app and device details on the client. Each device query is
        /// wrapped so that a failure yields "Unknown" instead of stopping the request. ar must be
        /// non-null, because its AccessToken is read without a check.
        /// </summary>
        private static async Task AddDefaultHeaders(HttpClient client, AuthenticationResult ar)
        {
            string logging_required_flag = "0";

            // The cached user is read only to set the logging flag; with no cached user, the flag
            // stays "0".
            User user = await Authentication.GetUserFromCache();

            if (user != null)
            {
                try
                {
                    // Only an explicit true sets "1"; if reading the property throws, the catch
                    // keeps "0".
                    if (user.AgreedToLogging == true)
                    {
                        logging_required_flag = "1";
                    }
                }
                catch
                {
                    logging_required_flag = "0";
                }
            }

            string appVersion;
            try
            {
                appVersion = AppInfo.VersionString;
            }
            catch 
            {
                appVersion = "Unknown";
            }

            string deviceModel;
            try
            {
                deviceModel = DeviceInfo.Model;
            }
            catch 
            {
                deviceModel = "Unknown";
            }

            string deviceOSVersion;
            try
            {
                deviceOSVersion = DeviceInfo.VersionString;
            }
            catch 
            {
                deviceOSVersion = "Unknown";
            }

            string devicePlatform;
            try
            {
                devicePlatform = Xamarin.Essentials.DeviceInfo.Platform.ToString();
            }
            catch 
            {
                // Reached when the Essentials platform query throws; the Xamarin.Forms runtime
                // platform name is used for iOS and Android, and anything else becomes "Unknown".
                if (Device.RuntimePlatform == Device.iOS)
                {
                    devicePlatform = Device.iOS.ToString();
                }
                else if (Device.RuntimePlatform == Device.Android)
                {
                    devicePlatform = Device.Android.ToString();
                }
                else
                {
                    devicePlatform = "Unknown";
                }
            }

            string deviceManufacturer;
            try
            {
                deviceManufacturer = DeviceInfo.Manufacturer;
            }
            catch 
            {
                deviceManufacturer = "Unknown";
            }

            // Add appends to DefaultRequestHeaders, so running this twice on one client would send
            // duplicate values; the fresh client made by each caller avoids that.
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", ar.AccessToken);
            client.DefaultRequestHeaders.Add("app_name", "BrisaroToolkit");
            client.DefaultRequestHeaders.Add("api_version", "1.0");
            client.DefaultRequestHeaders.Add("app_version", appVersion);
            // Asks the server to close the connection after each response, matching the
            // one-client-per-call pattern.
            client.DefaultRequestHeaders.Add("Connection", "close");
            client.DefaultRequestHeaders.Add("app_device_os", devicePlatform);
            client.DefaultRequestHeaders.Add("device_version", deviceOSVersion);
            client.DefaultRequestHeaders.Add("device_manufacturer", deviceManufacturer);
            client.DefaultRequestHeaders.Add("device_model", deviceModel);
            client.DefaultRequestHeaders.Add("country", App.UserCountry);
            // The language header is the Name of the culture returned by the ILocalize dependency
            // service, resolved again on every call.
            client.DefaultRequestHeaders.Add("lang_code", DependencyService.Get<MobileControls.Common.DependancyService.ILocalize>().GetCurrentCultureInfo().Name);
            client.DefaultRequestHeaders.Add("logging_required_flag", logging_required_flag);
        }
    }
}
