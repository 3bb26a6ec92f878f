/*
 * Result of a copy-to-days popup: the source day and the list of target days, all held as shorts.
 */
using MobileControls.Common.Validation;
using System.Collections.Generic;

namespace ConfigR.Model
{
    public class CopyToDaysPopupResult : ValidatableBase
    {
        public List<short> ToDays { get; set; }

        public short FromDay { get; set; }
    }
}
