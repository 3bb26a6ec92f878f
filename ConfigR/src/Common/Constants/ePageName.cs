namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Navigation names of the pages opened from the add-product flow; the member name is the
    /// registered page name.
    /// </summary>
    public enum ePageName
    {
        CommonDialog,
        AddProductBLEPage,
        LinkProductBLEPage,
        SuccessPage,
        PowerRatingPage
    }
}
