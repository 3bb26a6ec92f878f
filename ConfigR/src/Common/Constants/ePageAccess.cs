namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Navigation names of the pages opened from the product details page; the member name is the
    /// registered page name.
    /// </summary>
    public enum ePageAccess
    {
        AddProductBLEPage,
        AddProductScanPage,
        AddProductNamePage,
        AddProfileNamePage,
        ProductDetailsPage,
        ProductConfigurationPage,
        SelectProfilePage,
        SuccessPage
    }
}
