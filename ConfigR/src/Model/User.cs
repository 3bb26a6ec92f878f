/*
 * Holds a signed-in user's profile for binding and validation. First and last name are required
 * and start empty, and the role comes from the user's group.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace ConfigR.Model
{
    public class User : ValidatableBase
    {
        private string _firstName = string.Empty;
        [Required]
        public string FirstName
		{
            get => _firstName;
            set => SetProperty(ref _firstName, value);
		}

        private string _lastName = string.Empty;
        [Required]
		public string LastName
		{
			get => _lastName;
			set => SetProperty(ref _lastName, value);
		}

        public string EmailAddress { get; set; }

        public string PhoneNumber { get; set; }
        public string Id { get; set; }

        public int? IsActive { get; set; }
        public UserGroup Group { get; set; }

        public bool TermsAccepted { get; set; }

        /// <summary>
        /// The names are always joined with one space, so a missing last name leaves a trailing
        /// space.
        /// </summary>
        public string FullName => FirstName + " " + LastName;

        /// <summary>
        /// Falls back to "Consumer" when the group, its type or the type name is missing.
        /// </summary>
        public string UserRole => Group?.GroupType?.Name ?? "Consumer";

        public bool NoDbRecord { get; set; }

        private bool _agreedToLogging;
        public bool AgreedToLogging
        {
            get => _agreedToLogging;
            set => SetProperty(ref _agreedToLogging, value);
        }
	}
}
