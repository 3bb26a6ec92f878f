/*
 * Distinguishes verifying a new product from adding a wall controller to one.
 */
namespace ConfigR.Common.Constants
{
    public enum EProductVerifyPageMode
    {
        NewProduct,
        AddWallControllerToProduct
    }
}
