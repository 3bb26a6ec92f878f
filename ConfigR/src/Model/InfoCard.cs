/*
 * Content for an information card: image, title icon, title, text and an optional link.
 */
namespace ConfigR.Model
{
    public class InfoCard
    {
        public string ImageSource { get; set; }
        public string CardTitleIcon { get; set; }
        public string CardTitle { get; set; }
        public string CardText { get; set; }
        public string CardLinkText { get; set; }
        public string CardLinkAddress { get; set; }
        /// <summary>
        /// The link shows only when an address is set and non-empty.
        /// </summary>
        public bool CardLinkVisible => !string.IsNullOrEmpty(CardLinkAddress);
    }
}
