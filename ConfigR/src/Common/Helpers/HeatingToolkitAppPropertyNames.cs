namespace ConfigR.Common.Helpers
{
    /// <summary>
    /// Keys of the app's cache entries.
    /// </summary>
    public static class HeatingToolkitAppPropertyNames
    {
        /// <summary>
        /// The signed-in user's product list (List&lt;ToolkitAppliance&gt;).
        /// </summary>
        public const string Products = "Products";
    }
}
