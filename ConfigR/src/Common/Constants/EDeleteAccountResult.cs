/*
 * Account deletion outcomes; 2 means B2C removal succeeded but the database step failed.
 */
namespace ConfigR.Common.Constants
{
    public enum EDeleteAccountResult: int
    {
        Successfull = 0,
        DeleteFromB2CFailed = 1,
        DeleteFromDBFailedButB2CRemoved = 2
    }
}
