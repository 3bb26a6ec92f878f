/*
 * Carries a profile id and its full parameter list. Each parameter serializes with its id and its
 * encoded Value bytes.
 */
using ConfigR.Model.BluetoothParameters;
using System;
using System.Collections.Generic;

namespace ConfigR.Model
{
    public class UpdateToolkitProfileParamsRequest
    {
        public Guid ProfileId { get; set; }
        public List<BluetoothParameter> ToolkitProfileParams { get; set; }
    }
}
