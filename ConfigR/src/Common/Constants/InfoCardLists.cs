/*
 * Fixed sets of info cards, built once when the class is first used. Each card pairs an icon name,
 * a localized title and text, and an image name. The titles and texts are read from
 * LanguageResources at that moment. IntroCards holds three cards and AddProductCards holds two.
 * AddProductHelp repeats only the QR card.
 */
using System.Collections.Generic;
using ConfigR.Model;
using ConfigR.Resx;

namespace ConfigR.Common.Constants
{
    public static class InfoCardLists
    {
        /// <summary>
        /// Typed as IReadOnlyCollection, so callers get the count and enumeration but no add or
        /// remove through this type.
        /// </summary>
        public static readonly IReadOnlyCollection<InfoCard> IntroCards = new List<InfoCard>() {
            new InfoCard() { CardTitleIcon = "ic_help", CardTitle = LanguageResources.IntroCard1Title, CardText = LanguageResources.IntroCard1Detail, ImageSource = "img_info_help.gif" },
            new InfoCard() { CardTitleIcon = "ic_profiles", CardTitle = LanguageResources.IntroCard2Title, CardText = LanguageResources.IntroCard2Detail, ImageSource = "img_info_profile" },
            new InfoCard() { CardTitleIcon = "ic_claim", CardTitle = LanguageResources.IntroCard3Title, CardText = LanguageResources.IntroCard3Detail, ImageSource = "img_info_claim" }
        };

        public static readonly IReadOnlyCollection<InfoCard> AddProductCards = new List<InfoCard>() {
            new InfoCard() { CardTitleIcon = "ic_info_bt", CardTitle = LanguageResources.AddProductCard1Title, CardText = LanguageResources.AddProductCard1Detail, ImageSource = "img_info_bt" },
            new InfoCard() { CardTitleIcon = "ic_info_qr", CardTitle = LanguageResources.AddProductCard3Title, CardText = LanguageResources.AddProductCard3Detail, ImageSource = "img_info_locateqr.gif" }
        };

        /// <summary>
        /// Uses the same QR resource strings and image as the second AddProductCards entry, but as
        /// its own InfoCard instance.
        /// </summary>
        public static readonly IReadOnlyCollection<InfoCard> AddProductHelp = new List<InfoCard>() {
            new InfoCard() { CardTitleIcon = "ic_info_qr", CardTitle = LanguageResources.AddProductCard3Title, CardText = LanguageResources.AddProductCard3Detail, ImageSource="img_info_locateqr.gif" }
        };
    }
}
