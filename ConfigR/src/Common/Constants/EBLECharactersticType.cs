/*
 * Names characteristic value formats; the numbers are explicit and not ordered by size.
 */
using System;

namespace ConfigR.Common.Constants
{
    public enum EBLECharactersticType
    {
        Uint8 = 0,
        Uint32 = 1,
        Uint16 = 2,
        Utf8S32 = 3,
        Boolean = 4

    }
}
