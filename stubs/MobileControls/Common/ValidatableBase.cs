// Stand-in for MobileControls.Common.Validation.ValidatableBase, the base of the app's models: property change
// notification plus DataAnnotations validation of single properties, exposed to bindings as Errors[name].
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace MobileControls.Common.Validation
{
    public abstract class ValidatableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Errors[propertyName] is true while the property failed its last validation.
        /// </summary>
        [JsonIgnore]
        public ValidationErrors Errors { get; } = new ValidationErrors();

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
                return false;
            storage = value;
            RaisePropertyChanged(propertyName);
            // A property shown as invalid is checked again as soon as it changes.
            if (Errors[propertyName])
                ValidateProperty(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Runs the property's validation attributes; returns true when it is valid.
        /// </summary>
        public bool ValidateProperty(string propertyName)
        {
            var property = GetType().GetProperty(propertyName);
            if (property == null)
                return true;
            var context = new ValidationContext(this) { MemberName = propertyName };
            var valid = Validator.TryValidateProperty(property.GetValue(this), context, new List<ValidationResult>());
            Errors.Set(propertyName, !valid);
            return valid;
        }
    }

    public class ValidationErrors : INotifyPropertyChanged
    {
        private readonly Dictionary<string, bool> _errors = new Dictionary<string, bool>();

        public event PropertyChangedEventHandler PropertyChanged;

        public bool this[string propertyName] =>
            propertyName != null && _errors.TryGetValue(propertyName, out var hasError) && hasError;

        internal void Set(string propertyName, bool hasError)
        {
            if (this[propertyName] == hasError)
                return;
            _errors[propertyName] = hasError;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs($"Item[{propertyName}]"));
        }
    }
}
