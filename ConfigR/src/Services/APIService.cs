/*
 * Wraps each cloud endpoint in one method: request objects are serialized with Newtonsoft.Json and
 * posted, or fetched, through an injected client, and the client's generic calls return the typed
 * result. The service holds no state beyond its two clients, so its methods do not depend on one
 * another or on call order. GetFirmwareFiles is the only method that does its own processing: it
 * unpacks the downloaded firmware zip and fills each listed OtaReleaseConfigItem with its chip id
 * and parsed rows.
 */
using ConfigR.Common.Constants;
using ConfigR.Interfaces;
using ConfigR.Model;
using MobileControls.Common.Utils;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace ConfigR.Services
{
    /// <summary>
    /// Cloud calls for the app: user calls go to api/Identity, appliance and profile calls to
    /// api/Toolkit, firmware history to api/BluetoothFirmware. Errors are not caught here, so
    /// TokenFetchException and NoInternetException reach the view models.
    /// </summary>
    public class APIService : IAPIService
    {
        /// <summary>
        /// Client for the user's calls; every method here except the minimum-version check uses it.
        /// </summary>
        private readonly IClient _client;
        /// <summary>
        /// Used only by GetMinimumAppVersionByMobileAppName.
        /// </summary>
        private readonly IGuestClient _guestClient;

        public APIService(IClient client, IGuestClient guestClient)
        {
            _client = client;
            _guestClient = guestClient;
        }

        public async Task AddOrUpdateMobileAppUserRecord()
        {
            // The endpoint takes no parameters, so the body is an empty JSON object, and the NoRes
            // call hands no result back.
            await _client.PostSecureAsyncNoRes("api/Identity/AddOrUpdateMobileAppUserRecord", "{}");
        }

        public async Task<LogonResult> SyncUserDetails(AuthenticationResult ar)
        {
            // The AuthenticationResult is passed to the client along with the path, unlike the
            // other GET calls, which pass only the path.
            return await _client.GetSecureAsync<LogonResult>("api/Identity/SyncUserDetails", ar);
        }

        public async Task AcceptTermsAndConditions()
        {
            await _client.PostSecureAsyncNoRes("api/Identity/AcceptTermsAndConditions", "{}");
        }

        public async Task<int> DeleteAccount()
        {
            return await _client.PostSecureAsync<int>("api/Identity/DeleteUser", "{}");
        }

        public async Task EditProfile(EditProfileRequest request)
        {
            await _client.PostSecureAsyncNoRes("api/Identity/EditProfile", JsonConvert.SerializeObject(request));
        }

        public async Task<VerifyApplianceResult> VerifyApplianceIdAndCode(VerifyApplianceRequest verifyApplianceRequest)
        {
            // Only these three properties are copied into an anonymous object, so no other member
            // of VerifyApplianceRequest is serialized.
            var request = new
            {
                verifyApplianceRequest.ApplianceId,
                verifyApplianceRequest.SecurityCode,
                verifyApplianceRequest.CheckIfAlreadyHasWallController
            };

            return await _client.PostSecureAsync<VerifyApplianceResult>("api/Toolkit/VerifyApplianceIdAndCode", JsonConvert.SerializeObject(request));
        }

        public async Task<ToolkitAppliance> UnlinkProduct(string heaterId)
        {
            // The body is a JSON array holding one object, e.g. [{"HeaterId":"H1"}], whereas
            // RequestOwnership sends a single object.
            var lstToolkitAppliance = new List<object> { new { HeaterId = heaterId } };

            return await _client.PostSecureAsync<ToolkitAppliance>("api/Toolkit/UnlinkProduct", JsonConvert.SerializeObject(lstToolkitAppliance));
        }

        public async Task<AddApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest)
        {
            return await _client.PostSecureAsync<AddApplianceResult>("api/Toolkit/AddAppliance", JsonConvert.SerializeObject(addApplianceRequest));
        }

        public async Task<List<ToolkitAppliance>> GetAppliances()
        {
            return await _client.GetSecureAsync<List<ToolkitAppliance>>("api/Toolkit/GetAppliances");
        }

        public async Task<bool> RenameProduct(RenameProductRequest renameProductRequest)
        {
            return await _client.PostSecureAsync<bool>("api/Toolkit/RenameProduct", JsonConvert.SerializeObject(renameProductRequest));
        }

        public async Task<List<ToolkitProfile>> GetToolkitProfiles()
        {
            return await _client.GetSecureAsync<List<ToolkitProfile>>("api/Toolkit/GetToolkitProfiles");
        }

        public async Task<bool> RemoveToolkitProfiles(List<Guid> profileIdsToRemove)
        {
            // Newtonsoft writes each Guid as a string, so the body is a JSON array of id strings.
            return await _client.PostSecureAsync<bool>("api/Toolkit/RemoveToolkitProfiles", JsonConvert.SerializeObject(profileIdsToRemove));
        }

        public async Task<bool> RenameToolkitProfile(RenameToolkitProfileRequest renameToolkitProfileRequest)
        {
            return await _client.PostSecureAsync<bool>("api/Toolkit/RenameToolkitProfile", JsonConvert.SerializeObject(renameToolkitProfileRequest));
        }

        public async Task<ToolkitProfile> AddToolkitProfile(AddToolkitProfileRequest addToolkitProfileRequest)
        {
            return await _client.PostSecureAsync<ToolkitProfile>("api/Toolkit/AddToolkitProfile", JsonConvert.SerializeObject(addToolkitProfileRequest));
        }

        public async Task UpdateToolkitProfileParams(UpdateToolkitProfileParamsRequest updateToolkitProfileParamsRequest)
        {
            await _client.PostSecureAsyncNoRes("api/Toolkit/UpdateToolkitProfileParams", JsonConvert.SerializeObject(updateToolkitProfileParamsRequest));
        }

        public async Task<bool> ReleaseProduct(List<string> heaterIdsToRelease)
        {
            // Heater ids go as a plain JSON array of strings, e.g. ["H1","H2"]; ClaimProduct and
            // RemoveProduct send the same shape.
            return await _client.PostSecureAsync<bool>("api/Toolkit/ReleaseProduct", JsonConvert.SerializeObject(heaterIdsToRelease));
        }

        public async Task<bool> ClaimProduct(List<string> heaterIdsToClaim)
        {
            return await _client.PostSecureAsync<bool>("api/Toolkit/ClaimProduct", JsonConvert.SerializeObject(heaterIdsToClaim));
        }

        public async Task<bool> RemoveProduct(List<string> heaterIdsToRemove)
        {
            return await _client.PostSecureAsync<bool>("api/Toolkit/RemoveProduct", JsonConvert.SerializeObject(heaterIdsToRemove));
        }

        /// <summary>
        /// Runs before sign-in, so it goes through the guest client. The app name is the one the
        /// clients send in the app_name header.
        /// </summary>
        public async Task<string> GetMinimumAppVersionByMobileAppName()
        {
            return await _guestClient.GetSecureAsync<string>("api/Identity/GetMinimumAppVersionByMobileAppName?mobileAppName=BrisaroToolkit");
        }

        public async Task<User> GetUserDetails()
        {
            return await _client.GetSecureAsync<User>("api/Identity/GetUserDetails");
        }

        public async Task<bool> UpdateFirmwareVersion(UpdateFirmwareRequest request)
        {
            return await _client.PostSecureAsync<bool>("api/Toolkit/UpdateFirmwareVersion", JsonConvert.SerializeObject(request));
        }

        /// <summary>
        /// Downloads the firmware package (a zip with one JSON file listing the files, and one
        /// .cyacd file per entry). The first line of a .cyacd file holds the silicon id (first 4
        /// bytes) kept as ChipId; every line starting with ':' is one row.
        /// </summary>
        public async Task<List<OtaReleaseConfigItem>> GetFirmwareFiles(string url)
        {
            // The whole package is held in memory as one byte array before it is opened.
            var zipFile = await _client.DownloadZip(url);

            // Disposing the archive also disposes the MemoryStream it wraps, since it is not
            // opened with leaveOpen.
            using (var archive = new ZipArchive(new MemoryStream(zipFile), ZipArchiveMode.Read))
            {
                // First throws InvalidOperationException when the zip has no .json entry; when it
                // has several, the first in archive order is used.
                var configEntry = archive.Entries.First(e => e.FullName.EndsWith(".json", StringComparison.OrdinalIgnoreCase));
                var releaseConfig = JsonConvert.DeserializeObject<OtaReleaseConfig>(ReadEntry(configEntry));

                foreach (var item in releaseConfig.Ota_File_Structure)
                {
                    // Entries are matched by file name alone, whatever folder they sit in inside
                    // the zip; a listed file that is missing throws InvalidOperationException.
                    var entry = archive.Entries.First(e => Path.GetFileName(e.FullName) == item.FileName);
                    // Splitting on both CR and LF and dropping empty entries treats CRLF and LF
                    // line endings and blank lines alike.
                    var lines = ReadEntry(entry).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    // The first eight characters of the trimmed first line become ChipId; a first
                    // line shorter than eight characters throws ArgumentOutOfRangeException.
                    item.ChipId = ByteArrayHelper.StringToByteArray(lines[0].Trim().Substring(0, 8));
                    // Each later line that starts with ':' becomes one row, with the colon removed
                    // before conversion: ":00AB" passes "00AB" to StringToByteArray. Lines without
                    // the colon are skipped.
                    item.Rows = lines.Skip(1)
                        .Where(l => l.StartsWith(":"))
                        .Select(l => new FirmwareFileRow { FullRowBytes = ByteArrayHelper.StringToByteArray(l.Trim().Substring(1)) })
                        .ToList();
                    // Each file starts out unprocessed after a fresh download.
                    item.IsProcessed = false;

                    Logger.LogEvent($"Firmware file {item.FileName}: {item.Rows.Count} rows, chip id {BitConverter.ToString(item.ChipId)}", nameof(GetFirmwareFiles), typeof(APIService).ToString());
                }

                // Returns the list deserialized from the JSON, with its items filled in place and
                // kept in their JSON order.
                return releaseConfig.Ota_File_Structure;
            }
        }

        private static string ReadEntry(ZipArchiveEntry entry)
        {
            // The whole entry is read into one string, which both the config and the firmware
            // files need.
            using (var reader = new StreamReader(entry.Open()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// UserContext has internal setters that JSON does not fill, so it is built here from the
        /// user record the API returns.
        /// </summary>
        public async Task<UserContext> UpdatePhoneNumber(string phoneNumber)
        {
            var user = await _client.PostSecureAsync<User>("api/Identity/UpdatePhoneNumber", JsonConvert.SerializeObject(new { PhoneNumber = phoneNumber }));

            // A null reply returns null instead of a context with empty fields.
            if (user == null)
            {
                return null;
            }

            // AccessToken and AuthenticationResult are left unset here; the context only mirrors
            // the user fields of the reply.
            return new UserContext
            {
                Name = user.FullName,
                UserIdentifier = user.Id,
                IsLoggedOn = true,
                GivenName = user.FirstName,
                FamilyName = user.LastName,
                EMailAddress = user.EmailAddress,
                PhoneNumber = user.PhoneNumber
            };
        }

        public async Task AddFirmwareUpdateHistory(AddFirmwareUpdateHistoryRequest historyToAdd)
        {
            await _client.PostSecureAsyncNoRes("api/BluetoothFirmware/AddBluetoothFirmwareHistory", JsonConvert.SerializeObject(historyToAdd));
        }

        public async Task UpdateLoggingPreferences(UpdateLoggingPreferencesRequest request)
        {
            await _client.PostSecureAsyncNoRes("api/Identity/UpdateLoggingPreferences", JsonConvert.SerializeObject(request));
        }

        public async Task<ERequestOwnershipResult> RequestOwnership(string heaterId)
        {
            // The reply is deserialized straight into the enum value.
            return await _client.PostSecureAsync<ERequestOwnershipResult>("api/Toolkit/RequestOwnership", JsonConvert.SerializeObject(new { HeaterId = heaterId }));
        }

        public async Task<ETransferOwnershipResult> TransferOwnership(TransferOwnershipRequest transferOwnershipRequest)
        {
            return await _client.PostSecureAsync<ETransferOwnershipResult>("api/Toolkit/TransferOwnership", JsonConvert.SerializeObject(transferOwnershipRequest));
        }
    }
}
