/*
 * Chooses whether the information page shows boost or product mode content.
 */
namespace ConfigR.Common.Constants
{
    public enum EInformationPageMode
    {
        Boost,
        ProductMode
    }
}
