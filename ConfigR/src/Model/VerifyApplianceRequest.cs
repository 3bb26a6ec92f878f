/*
 * Carries the appliance id and security code to verify; both are required.
 */
using MobileControls.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace ConfigR.Model
{
    public class VerifyApplianceRequest : ValidatableBase
    {
        private string _applianceId;
        [Required]
        public string ApplianceId
        {
            // The raw input is stored, but reads return it upper-cased and trimmed, so validation
            // and callers see the normalised form. Null stays null.
            get => _applianceId?.ToUpper().Trim();
            set => SetProperty(ref _applianceId, value);
        }

        private string _securityCode;
        [Required]
        public string SecurityCode
        {
            get => _securityCode?.ToUpper().Trim();
            set => SetProperty(ref _securityCode, value);
        }

        public bool CheckIfAlreadyHasWallController { get; set; }
    }
}
