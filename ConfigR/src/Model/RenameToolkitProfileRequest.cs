/*
 * Carries the id of a toolkit profile and the new name to give it.
 */
using System;

namespace ConfigR.Model
{
    public class RenameToolkitProfileRequest
    {
        public Guid ProfileId { get; set; }
        public string NewProfileName { get; set; }
    }
}
