/*
 * Says whether the country picker opened automatically or at the user's request.
 */
namespace ConfigR.Common.Constants
{
    public enum eSelectCountryMode
    {
        AutoPopup,
        ManualPopup
    }
}
