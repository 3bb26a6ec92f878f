/*
 * Selectable country entry with a code, a required name and a display name. Only Selected raises
 * change notification.
 */
using MobileControls.Common.Validation;
using System.ComponentModel.DataAnnotations;

namespace ConfigR.Model
{
    public class CountryListItem : ValidatableBase
    {
        public string Code { get; set; }
        [Required]
        public string Name { get; set; }
        public string DisplayName { get; set; }
        private bool _selected;
        public bool Selected { get => _selected; set => SetProperty(ref _selected, value, nameof(Selected)); }
        /// <summary>
        /// Returns DisplayName unchanged.
        /// </summary>
        public string TrimmedDisplayName => DisplayName;
    }
}
