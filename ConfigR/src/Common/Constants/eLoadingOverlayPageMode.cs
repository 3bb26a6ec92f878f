/*
 * Holds the firmware type and page mode enums. In eMode, RenameProduct is fixed at 3, so 2 has no
 * name and later members continue from 4 up to PowerLoading at 12.
 */
using System.Collections.Generic;

namespace ConfigR.Common.Constants
{
    public enum eFirmwareType
    {
        Stack,
        Application,
        ACC
    }

    public enum eMode
    {
        ProductControlAdd,
        ProductDetailsLink,
        RenameProduct = 3,
        AddProduct,
        RemoveProduct,
        ReleaseProduct,
        ClaimProduct,
        RenameProfile,
        DeleteProfiles,
        AddProfile,
        SelectProfileToApply,
        PowerLoading
    }
}
