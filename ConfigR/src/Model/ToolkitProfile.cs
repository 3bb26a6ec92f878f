/*
 * Holds a saved toolkit profile: its name, owner, product model and the Bluetooth parameters it
 * applies. The parameter list hides any entries deserialized as the unknown fallback type.
 */
using MobileControls.Common.Validation;
using System;
using System.ComponentModel.DataAnnotations;
using System.Collections.Generic;
using ConfigR.Model.BluetoothParameters;
using System.Linq;

namespace ConfigR.Model
{
    public class ToolkitProfile : ValidatableBase
    {
        
        public Guid ProfileId { get; set; }
        private string _name;
        [Required]
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }
        public string UserId { get; set; }
        public DateTime DateAdded { get; set; }
        public bool IsDefault { get; set; }

        private bool _isSelected;
		[Newtonsoft.Json.JsonIgnore]
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string ProductModelId { get; set; }
        public string ProductModelName { get; set; }
        public string ProductTypeName { get; set; }

        private List<BluetoothParameter> _toolkitProfileParams;
        public List<BluetoothParameter> ToolkitProfileParams
        {
            // When a list is stored, each read returns a new filtered copy, so adding to the
            // result does not change the profile. Only when nothing is stored is an empty list
            // created, kept and returned directly.
            get => _toolkitProfileParams?.Where(x => !(x is UnknownExpression))?.ToList() ?? (_toolkitProfileParams = new List<BluetoothParameter>());
            set
            {
                SetProperty(ref _toolkitProfileParams, value);
            }
        }

        /// <summary>
        /// An exact, case-sensitive match on the product type name.
        /// </summary>
        public bool IsStorageHeater()
        {
            return ProductTypeName == "Storage Heater";
        }
    }
}
