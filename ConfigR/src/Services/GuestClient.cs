/*
 * Sends unauthenticated JSON requests to GuestApiBaseUrl, following the same pattern as the
 * authenticated client but with no token. Each method builds a fresh HttpClient, adds app and
 * device headers through AddDefaultHeaders and sends the request. Statuses 410, 403 and 504 map to
 * their own exceptions, and other failing statuses map to GeneralApiClientException. WebException
 * and HttpRequestException become NoInternetException, and any other exception propagates
 * unchanged.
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

namespace ConfigR.Services
{
    /// <summary>
    /// Implements IGuestClient; its only state is the injected configuration, read for the base URL
    /// on each call.
    /// </summary>
    public class GuestClient : IGuestClient
    {
        /// <summary>
        /// Supplies GuestApiBaseUrl, which is concatenated directly with apiUrl, so one of them
        /// must hold the joining slash.
        /// </summary>
        private readonly IConfiguration _configuration;

        public GuestClient(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        /// <summary>
        /// GETs apiUrl and deserializes the body as T; timeout is in milliseconds, so 50000 means
        /// 50 seconds.
        /// </summary>
        public async Task<T> GetSecureAsync<T>(string apiUrl, int timeout = 50000, bool forceRefreshToken = false)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(timeout) })
                {
                    using (var request = new HttpRequestMessage(HttpMethod.Get, _configuration.GuestApiBaseUrl + apiUrl))
                    {
                        // Must run before SendAsync, because default headers are merged into the
                        // request when it is sent.
                        await AddDefaultHeaders(client);

                        using (var response = await client.SendAsync(request))
                        {
                            // A 403 here becomes NoAccessException, while a 500 becomes
                            // GeneralApiClientException carrying the reason phrase; both are
                            // thrown inside the try and leave through the general catch.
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
                                        throw new GeneralApiClientException(response.ReasonPhrase);
                                }
                            }
                            
                            // The body is read whole as a string; Json.NET throws if it does not
                            // fit T, and that exception passes through the general catch.
                            var result = await response.Content.ReadAsStringAsync();
                            return JsonConvert.DeserializeObject<T>(result);
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // Only this GET keeps the transport error's message; the other methods replace it
                // with fixed text.
                throw new NoInternetException("Web exception - Could not contact API - No Internet: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Other exceptions, such as the mapped status exceptions or the
                // TaskCanceledException HttpClient raises on timeout, are written to the console
                // and rethrown with their stack trace.
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Posts the already serialized jstring as UTF-8 application/json and deserializes the
        /// reply as T, with a fixed 50-second timeout.
        /// </summary>
        public async Task<T> PostSecureAsync<T>(string apiUrl, string jstring)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    await AddDefaultHeaders(client);
                    
                    var content = new StringContent(jstring, Encoding.UTF8, "application/json");

                    using (var response = await client.PostAsync(_configuration.GuestApiBaseUrl + apiUrl, content))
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
                                    throw new GeneralApiClientException(response.ReasonPhrase);
                            }
                        }

                        var result = await response.Content.ReadAsStringAsync();
                        return JsonConvert.DeserializeObject<T>(result);
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                // With no general catch, every other exception, including the status exceptions
                // above, propagates unchanged.
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }

        /// <summary>
        /// Posts like PostSecureAsync but ignores the reply body; any 2xx status completes the task
        /// normally.
        /// </summary>
        public async Task PostSecureAsyncNoRes(string apiUrl, string jstring)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    await AddDefaultHeaders(client);

                    var content = new StringContent(jstring, Encoding.UTF8, "application/json");

                    using (var response = await client.PostAsync(_configuration.GuestApiBaseUrl + apiUrl, content))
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
                                    throw new GeneralApiClientException(response.ReasonPhrase);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }

        /// <summary>
        /// Sends DELETE and returns true on any 2xx status; failures throw, so false is never
        /// returned.
        /// </summary>
        public async Task<bool> DeleteSecureAsync(string apiUrl)
        {
            try
            {
                using (var client = new HttpClient { Timeout = TimeSpan.FromMilliseconds(50000) })
                {
                    await AddDefaultHeaders(client);

                    using (var response = await client.DeleteAsync(_configuration.GuestApiBaseUrl + apiUrl))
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
                                    throw new GeneralApiClientException(response.ReasonPhrase);
                            }
                        }

                        return true;
                    }
                }
            }
            catch (Exception ex) when (ex is WebException || ex is HttpRequestException)
            {
                throw new NoInternetException("Could not contact API - No Internet");
            }
        }

        /// <summary>
        /// Adds the same app and device headers as the authenticated client, except the
        /// Authorization, country and lang_code headers. Each device query falls back to "Unknown"
        /// if it throws, so gathering headers never stops a request.
        /// </summary>
        private static async Task AddDefaultHeaders(HttpClient client)
        {
            string logging_required_flag = "0";

            // The cached user is read even for guest calls, only to decide the logging flag; with
            // no cached user, the flag stays "0".
            User user = await Authentication.GetUserFromCache();

            if (user != null)
            {
                try
                {
                    // Only an explicit true sets "1"; the catch keeps "0" if reading the property
                    // throws.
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
                // platform string picks iOS, Android or "Unknown".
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

            // Each caller passes a freshly created client, so these Add calls never meet existing
            // values and cannot duplicate headers.
            client.DefaultRequestHeaders.Add("app_name", "BrisaroToolkit");
            client.DefaultRequestHeaders.Add("api_version", "1.0");
            client.DefaultRequestHeaders.Add("app_version", appVersion);
            // Asks the server to close the connection after each response, matching the client
            // that is disposed after each call.
            client.DefaultRequestHeaders.Add("Connection", "close");
            client.DefaultRequestHeaders.Add("app_device_os", devicePlatform);
            client.DefaultRequestHeaders.Add("device_version", deviceOSVersion);
            client.DefaultRequestHeaders.Add("device_manufacturer", deviceManufacturer);
            client.DefaultRequestHeaders.Add("device_model", deviceModel);
            client.DefaultRequestHeaders.Add("logging_required_flag", logging_required_flag);
        }
    }
}
