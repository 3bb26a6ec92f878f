using ConfigR.Common.Constants;
using ConfigR.Model;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ConfigR.Interfaces
{
    /// <summary>
    /// Cloud calls for the signed-in user; ownership moves through a request, a manager approval,
    /// then the user's accept or decline, so RequestOwnership comes before TransferOwnership.
    /// </summary>
    public interface IAPIService
    {
        /// <summary>
        /// Results with a zero member, such as ERequestOwnershipResult and
        /// ETransferOwnershipResult, read as failure when left at default; DeleteAccount returns an
        /// int in EDeleteAccountResult terms, where 0 is success. UnlinkProduct expects the heater
        /// first in the appliance list it sends. ReleaseProduct hands ownership to the device
        /// manager without moving any profile.
        /// </summary>
        Task AddOrUpdateMobileAppUserRecord();

        /// <summary>
        /// Synchronize the current app with the user context on the server
        /// - check if exists and create user in db if not existing
        /// - fetch other details and populate User 
        /// </summary>
        /// <returns></returns>
        Task<LogonResult> SyncUserDetails(AuthenticationResult ar);

        /// <summary>
        /// Accepts terms and conditions
        /// </summary>
        /// <returns></returns>
        Task AcceptTermsAndConditions();

        /// <summary>
        /// Deletes user account from b2c and updated user record in database to inactive
        /// </summary>
        Task<int>  DeleteAccount();

        /// <summary>
        /// creates a user profile in the cloud database and updates the B2C
        /// </summary>
        /// <param name="request">Edit profile request</param>
        /// <returns></returns>
        Task EditProfile(EditProfileRequest request);

        /// <summary>
        /// Get heated appliance details for given deviceId and appliance code
        /// </summary>
        Task<VerifyApplianceResult> VerifyApplianceIdAndCode(VerifyApplianceRequest verifyApplianceRequest);

        /// <summary>
        /// Remove heater id mapping from user, needs to be packaged in lstToolkitAppliance as first item. Hence called UnlinkProduct
        /// </summary>
        Task<ToolkitAppliance> UnlinkProduct(string heaterId);

        /// <summary>
        /// Add Appliance
        /// </summary>
        /// <returns></returns>
        Task<AddApplianceResult> AddAppliance(AddApplianceRequest addApplianceRequest);

        /// <summary>
        /// Gets appliances for current logged-in user
        /// </summary>
        /// <returns></returns>
        Task<List<ToolkitAppliance>> GetAppliances();

        /// <summary>
        /// Renames the given product
        /// </summary>
        /// <returns></returns>
        Task<bool> RenameProduct(RenameProductRequest renameProductRequest);

        /// <summary>
        /// Gets toolkit profiles
        /// </summary>
        /// <returns></returns>
        Task<List<ToolkitProfile>> GetToolkitProfiles();

        /// <summary>
        /// Deletes the list of toolkit profile instances
        /// </summary>
        /// <returns></returns>
        Task<bool> RemoveToolkitProfiles(List<Guid> profileIdsToRemove);

        /// <summary>
        /// Renames toolkit profile
        /// </summary>
        /// <returns></returns>
        Task<bool> RenameToolkitProfile(RenameToolkitProfileRequest renameToolkitProfileRequest);

        /// <summary>
        /// Adds toolkit profile
        /// </summary>
        /// <returns></returns>
        Task<ToolkitProfile> AddToolkitProfile(AddToolkitProfileRequest addToolkitProfileRequest);

        /// <summary>
        /// Updates toolkit profile params
        /// </summary>
        /// <returns></returns>
        Task UpdateToolkitProfileParams(UpdateToolkitProfileParamsRequest updateToolkitProfileParamsRequest);

        /// <summary>
        /// Releases product and sets the ownership to the device manager. Note, no profile is transferred in this case
        /// Device manager can apply a profile or they can let the user for release a new device
        /// </summary>
        /// <returns></returns>
        Task<bool> ReleaseProduct(List<string> heaterIdsToRelease);

        /// <summary>
        /// Claims product. The product will be claimed by the current user.
        /// If the product is assigned to a different user for some other reason, the device manager will have to reassign the product
        /// </summary>
        /// <returns></returns>
        Task<bool> ClaimProduct(List<string> heaterIdsToClaim);

        /// <summary>
        /// Removes product from dedicated product profile and the given account
        /// </summary>
        /// <returns></returns>
        Task<bool> RemoveProduct(List<string> heaterIdsToRemove);

        /// <summary>
        /// Gets the minimum app version for the given mobile app name
        /// </summary>
        /// <returns></returns>
        Task<string> GetMinimumAppVersionByMobileAppName(); //ConfigR

        /// <summary>
        /// Gets the user details for the given user id
        /// </summary>
        /// <returns></returns>
        Task<User> GetUserDetails();

        /// <summary>
        /// Updates firmware version of the product
        /// </summary>
        /// <returns></returns>
        Task<bool> UpdateFirmwareVersion(UpdateFirmwareRequest request);

        /// <summary>
        /// Gets firmware file details from the given file
        /// </summary>
        /// <returns></returns>
        Task<List<OtaReleaseConfigItem>> GetFirmwareFiles(string url); //ConfigR

        /// <summary>
        /// Updates phone number
        /// </summary>
        Task<UserContext> UpdatePhoneNumber(string phoneNumber);

        /// <summary>
        /// Adds firmware update history
        /// </summary>
        /// <returns></returns>
        Task AddFirmwareUpdateHistory(AddFirmwareUpdateHistoryRequest historyToAdd);

        /// <summary>
        /// Updates logging preferences
        /// </summary>
        /// <returns></returns>
        Task UpdateLoggingPreferences(UpdateLoggingPreferencesRequest request);

        //if PM is set to Unapproved, user has tocreate a request first - PendingPMVerification 
        //then the PM gets the email for this and has to approve or not - TransferInProgress 
        //then the PM receives another email that the user has accepted or declined the transfer
        
        /// <summary>
        /// When ownership has not been accepted by PM yet
        /// </summary>     
        Task<ERequestOwnershipResult> RequestOwnership(string heaterId);

        /// <summary>
        /// When pending PM verification is true, user can transfer ownership with email address
        /// </summary>  
        Task<ETransferOwnershipResult> TransferOwnership(TransferOwnershipRequest transferOwnershipRequest);
    }
}
