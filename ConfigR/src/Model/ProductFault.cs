/*
 * Holds fault records and product-model extension records as bindable, validatable objects.
 * Setters go through SetProperty so bound views see changes, while the derived display strings are
 * recomputed on each read.
 */
using ConfigR.Common.Constants;
using MobileControls.Common.Validation;
using System.Collections.Generic;
using System.Linq;

namespace ConfigR.Model
{
    public class ProductFault : ValidatableBase
    {
        private string _description;
        private List<string> _faultAppliances;
        private List<string> _faultSolutionDetail;
        private EFaultCodeIds _id;
        private string _title;

        public EFaultCodeIds Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        /// <summary>
        /// Id uses the enum's default formatting, which gives the member name for defined values
        /// and the number otherwise.
        /// </summary>
        public string TitleWithCode => $"{_title} [Error {Id}]";

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public List<string> FaultAppliances
        {
            get => _faultAppliances;
            set => SetProperty(ref _faultAppliances, value);
        }

        /// <summary>
        /// Joins the appliances with a comma and a space, so two entries A and B give "A, B".
        /// FaultAppliances must be non-null when this is read.
        /// </summary>
        public string FaultAppliancesString => string.Join(", ", FaultAppliances.Select(s => s.ToString()));

        public List<string> FaultSolutionDetail
        {
            get => _faultSolutionDetail;
            set => SetProperty(ref _faultSolutionDetail, value);
        }
    }

    /// <summary>
    /// A keyed value with an id and a description, attached to a product model.
    /// </summary>
    public class ProductModelExtension : ValidatableBase
    {
        private string _description;
        private string _extensionKey;
        private string _id;
        private string _value;

        public string Id
        {
            get => _id;
            set => SetProperty(ref _id, value);
        }

        public string ExtensionKey
        {
            get => _extensionKey;
            set => SetProperty(ref _extensionKey, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public string Value
        {
            get => _value;
            set => SetProperty(ref _value, value);
        }
    }
}
