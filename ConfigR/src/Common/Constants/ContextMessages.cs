/*
 * Builds, in a single constructor, the fixed set of menu definitions that the app's context
 * dialogs draw from. Each definition is a Context with an optional title, title colour and
 * title-visibility flag, plus an ObservableCollection of ContextItem entries. Each entry pairs an
 * eDialogItems Id with text read from LanguageResources, and can also carry an icon name, an
 * icon-visibility flag, an enabled flag and an opacity. Many menus come in several variants, one
 * per device or list state, such as claimed, connected, linked to a wall controller, or with no
 * products. The variants differ only in which entries appear and which are dimmed. Nothing here
 * chooses a menu or handles a selection; that is left to code that reads the public fields.
 */
using System.Collections.ObjectModel;
using ConfigR.Model;
using ConfigR.Resx;
using static ConfigR.Model.ContextItem;

namespace ConfigR.Common.Constants
{
    /// <summary>
    /// Has no logic beyond its constructor, which assigns every one of the forty Context fields
    /// declared below. The fields are public and not readonly, so any holder of an instance can
    /// replace a whole menu or add and remove entries in its ItemList. Such changes are seen by
    /// every later reader of that same instance, but not by other instances.
    /// </summary>
    public class ContextMessages
    {
        /// <summary>
        /// Each field is one menu. A suffix such as NoProduct, NoProductsYet, SocialOnly,
        /// ServerProfile or StorageHeater marks a trimmed or altered copy of the menu with the same
        /// stem, built separately rather than derived from it.
        /// </summary>
        public Context ChargeControllerContext;
        public Context ApplySelectionContext;
        /// <summary>
        /// Holds only the schedules entry of ApplySelectionContext, with the same Id, text, icon,
        /// title and colour.
        /// </summary>
        public Context ApplySelectionOnlyProductScheduleContext;
        public Context DefaultProfileDetailsContext;
        /// <summary>
        /// Same three entries as DefaultProfileDetailsContext, but the first entry is disabled and
        /// dimmed.
        /// </summary>
        public Context DefaultProfileDetailsNoProductContext;
        public Context DeleteProfilesContext;
        public Context DeselectAllContext;
        public Context LoginContext;
        /// <summary>
        /// LoginContext without the ChangePhoneNumber and ForgotPassword entries; the remaining
        /// three keep their relative order.
        /// </summary>
        public Context LoginContextSocialOnly;
        public Context ModeMenuContext;
        /// <summary>
        /// Keeps Timer, Boost and Frost from ModeMenuContext in the same order and drops Manual,
        /// Away and Eco.
        /// </summary>
        public Context ModeMenuStorageHeaterContext;
        public Context PowerLoadingContext;
        /// <summary>
        /// The eight Product...WallControllerContext fields cover every combination of claimed,
        /// connected and linked (2 × 2 × 2 = 8). The caller must pick the one field that matches
        /// all three states, since no single menu is adjusted at run time here.
        /// </summary>
        public Context ProductClaimedConnectedAndLinkedToWallControllerContext;
        public Context ProductClaimedConnectedAndNotLinkedToWallControllerContext;
        public Context ProductClaimedNotConnectedAndLinkedToWallControllerContext;
        public Context ProductClaimedNotConnectedAndNotLinkedToWallControllerContext;
        public Context ProductContext;
        /// <summary>
        /// Same stem as ProductContext, but it has an extra Claim entry and three of its four
        /// entries disabled.
        /// </summary>
        public Context ProductContextNoProductsYet;
        public Context ProductNotClaimedConnectedAndLinkedToWallControllerContext;
        public Context ProductNotClaimedConnectedAndNotLinkedToWallControllerContext;
        public Context ProductNotClaimedNotConnectedAndLinkedToWallControllerContext;
        public Context ProductNotClaimedNotConnectedAndNotLinkedToWallControllerContext;
        /// <summary>
        /// The two ProductWallController fields differ only in their last entry: Release when
        /// claimed, Claim when not claimed.
        /// </summary>
        public Context ProductWallControllerClaimedContext;
        public Context ProductWallControllerNotClaimedContext;
        public Context ProfileConfigurationContext;
        /// <summary>
        /// ProfileConfigurationContext without its OverrideConfigurationWithProfile entry.
        /// </summary>
        public Context ProfileConfigurationContextServerProfile;
        public Context ProfileDetailsContext;
        /// <summary>
        /// Same five entries as ProfileDetailsContext, but the first entry is disabled and dimmed.
        /// </summary>
        public Context ProfileDetailsNoProductContext;
        public Context RunBackDurationContext;
        public Context ScheduleMenuContext;
        public Context SelectAllContext;
        /// <summary>
        /// Declared among the S fields but built first in the constructor. The build order has no
        /// effect, because no menu reads another field.
        /// </summary>
        public Context AdditionalExtraChargeContext;
        /// <summary>
        /// The four StorageHeater fields cover claimed × connected. None of them has a link or
        /// unlink entry, unlike the Product...WallController menus.
        /// </summary>
        public Context StorageHeaterClaimedAndConnectedContext;
        public Context StorageHeaterClaimedAndNotConnectedContext;
        public Context StorageHeaterNotClaimedAndConnectedContext;
        public Context StorageHeaterNotClaimedAndNotConnectedContext;
        public Context TempUnitContext;
        public Context TimerMenuContext;
        public Context UnlinkFromWallControllerConfirmationContext;
        public Context ViewScheduleMenuContext;

        /// <summary>
        /// Every call builds new Context objects and a new ObservableCollection for each menu,
        /// reading each LanguageResources property once at that moment. No block reads a field set
        /// by another block, so the blocks can be reordered freely, and the values captured are
        /// those the resource class returned while this constructor ran.
        /// </summary>
        public ContextMessages()
        {
            // Eight entries, ZeroHours through SevenHours, one per whole hour from 0 to 7, with
            // every icon hidden. Title and TitleColor are set but IsTitleVisible is not, so
            // whether the title shows depends on that flag's default in Context.
            AdditionalExtraChargeContext = new Context()
            {
                Title = LanguageResources.WhatDoYouWantToOverride,
                TitleColor = "#D62945",
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                         // The Ids OneHours, TwoHours and FourHours here are the same eDialogItems
                         // values used by RunBackDurationContext. Code that receives only an Id
                         // therefore cannot tell which of the two menus it came from without also
                         // knowing which menu was shown.
                         Id = eDialogItems.ZeroHours,
                         Text = LanguageResources.ZeroH,
                         IsIconVisible = false,
                    },
                    new ContextItem
                    {
                        Id = eDialogItems.OneHours,
                        Text = LanguageResources.OneH,
                        IsIconVisible = false,
                    },
                    new ContextItem
                    {
                         Id = eDialogItems.TwoHours,
                         Text = LanguageResources.TwoH,
                         IsIconVisible = false,
                    },
                    new ContextItem
                    {
                         Id = eDialogItems.ThreeHours,
                         Text = LanguageResources.ThreeH,
                         IsIconVisible = false,
                    },
                    new ContextItem
                    {
                         Id = eDialogItems.FourHours,
                         Text = LanguageResources.FourH,
                         IsIconVisible = false,
                    },
                    new ContextItem
                    {
                         Id = eDialogItems.FiveHours,
                         Text = LanguageResources.FiveH,
                         IsIconVisible = false,
                    },
                    new ContextItem
                    {
                         Id = eDialogItems.SixHours,
                         Text = LanguageResources.SixH,
                         IsIconVisible = false,
                    },
                    new ContextItem
                    {
                         Id = eDialogItems.SevenHours,
                         Text = LanguageResources.SevenH,
                         IsIconVisible = false,
                    },
                },
            };

            // Offers three scopes (configuration only, schedules only, or both), each with the
            // "ic_over" icon. It shows its title explicitly and uses the same title text and
            // colour as AdditionalExtraChargeContext.
            ApplySelectionContext = new Context()
            {
                Title = LanguageResources.WhatDoYouWantToOverride,
                IsTitleVisible = true,
                TitleColor = "#D62945",
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // IsIconVisible is not set on these entries, so the icon shows or hides
                        // according to ContextItem's default. Icon is a plain string and must
                        // match the image name exactly as written.
                        Icon = "ic_over",
                        Id = eDialogItems.OnlyProductConfiguration,
                        Text = LanguageResources.OnlyProductConfiguration
                    },
                    new ContextItem
                    {
                        Icon = "ic_over",
                        Id = eDialogItems.OnlyProductSchedules,
                        Text = LanguageResources.OnlyProductSchedules,
                    },
                    new ContextItem
                    {
                        Icon = "ic_over",
                        Id = eDialogItems.ProductConfigurationAndSchedules,
                        Text = LanguageResources.ProductConfigurationAndSchedules,
                    },
                },
            };

            // One-entry variant. Choosing the only entry yields the same Id, OnlyProductSchedules,
            // as choosing the second entry of ApplySelectionContext.
            ApplySelectionOnlyProductScheduleContext = new Context()
            {
                Title = LanguageResources.WhatDoYouWantToOverride,
                IsTitleVisible = true,
                TitleColor = "#D62945",
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Id, Text and Icon are copied from ApplySelectionContext's second entry
                        // rather than shared. Editing one does not change the other.
                        Icon = "ic_over",
                        Id = eDialogItems.OnlyProductSchedules,
                        Text = LanguageResources.OnlyProductSchedules,
                    },
                },
            };

            // No title properties are set. The four entries are an off choice (text OffCaps), an
            // automatic choice and two percentage choices, in that order.
            ChargeControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Every entry in this list sets IsIconVisible to false and gives no Icon,
                        // so each entry carries text only.
                        IsIconVisible = false,
                        Id = eDialogItems.ChargeOff,
                        Text = LanguageResources.OffCaps,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.ChargeAuto,
                        Text = LanguageResources.Auto,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.EightyPercentAc,
                        Text = LanguageResources.EightyPercentAC,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.SeventyTwoPercentAc,
                        Text = LanguageResources.SeventyTwoPercentAC,
                    },
                },
            };

            // Apply, view and copy actions for a default profile. Compared with
            // ProfileDetailsContext, it has ViewProfile in place of RenameProfile, EditProfile and
            // DeleteProfile.
            DefaultProfileDetailsContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // The "ic_over" icon is reused across apply, override and reset entries in
                        // several menus. The Id, not the icon, separates them.
                        Icon = "ic_over",
                        Id = eDialogItems.ApplyProfileToConnectedProduct,
                        Text = LanguageResources.ApplyProfileToConnectedProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_password",
                        Id = eDialogItems.ViewProfile,
                        Text = LanguageResources.ViewProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_file_copy",
                        Id = eDialogItems.MakeACopy,
                        Text = LanguageResources.MakeACopy,
                    },
                },
            };

            // Built for the case with no connected product: the apply entry is turned off, while
            // viewing and copying stay as in DefaultProfileDetailsContext.
            DefaultProfileDetailsNoProductContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Sets both IsEnabled false and Opacity 0.3 on the apply entry. The other
                        // two entries set neither, so they keep ContextItem's defaults.
                        Icon = "ic_over",
                        Id = eDialogItems.ApplyProfileToConnectedProduct,
                        Text = LanguageResources.ApplyProfileToConnectedProduct,
                        IsEnabled = false,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_password",
                        Id = eDialogItems.ViewProfile,
                        Text = LanguageResources.ViewProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_file_copy",
                        Id = eDialogItems.MakeACopy,
                        Text = LanguageResources.MakeACopy,
                    },
                },
            };

            // One-entry menu. Its Id, DeleteProfiles, is distinct from DeleteProfile in
            // ProfileDetailsContext.
            DeleteProfilesContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Uses "ic_delete", the same icon string as DeleteProfile and
                        // RemoveProduct elsewhere in this class.
                        Icon = "ic_delete",
                        Id = eDialogItems.DeleteProfiles,
                        Text = LanguageResources.DeleteProfiles,
                    },
                },
            };

            // One-entry menu paired with SelectAllContext. Both use the "ic_select_all" icon, so
            // switching between them means swapping the whole Context rather than editing text.
            DeselectAllContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Id DeselectAll with text DeselectAll; nothing else is set.
                        Icon = "ic_select_all",
                        Id = eDialogItems.DeselectAll,
                        Text = LanguageResources.DeselectAll,
                    },
                },
            };

            // Five text-only entries: change country, change phone number, forgot password and two
            // support entries, in that order.
            LoginContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // The support Ids GDUKSupport and GDGermanySupport keep the same resource
                        // names for their text.
                        IsIconVisible = false,
                        Id = eDialogItems.ChangeCountry,
                        Text = LanguageResources.ChangeCountry,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.ChangePhoneNumber,
                        Text = LanguageResources.ChangePhoneNumber,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.ForgotPassword,
                        Text = LanguageResources.ForgotPassword,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.GDUKSupport,
                        Text = LanguageResources.GDUKSupport,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.GDGermanySupport,
                        Text = LanguageResources.GDGermanySupport,
                    },
                },
            };

            // Three of LoginContext's five entries. The phone-number and password entries are left
            // out and the order of the rest is kept.
            LoginContextSocialOnly = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Every entry here sets IsIconVisible false, as in LoginContext.
                        IsIconVisible = false,
                        Id = eDialogItems.ChangeCountry,
                        Text = LanguageResources.ChangeCountry,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.GDUKSupport,
                        Text = LanguageResources.GDUKSupport,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.GDGermanySupport,
                        Text = LanguageResources.GDGermanySupport,
                    },
                },
            };

            // Six heating modes with icons, in the order Timer, Manual, Away, Boost, Eco, Frost.
            ModeMenuContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // The Icon string "ic_shedule" is used for Timer in both mode menus and in
                        // no other entry. It is matched as written.
                        Icon = "ic_shedule",
                        Id = eDialogItems.Timer,
                        Text = LanguageResources.Timer,
                    },
                    new ContextItem
                    {
                        Icon = "ic_manual",
                        Id = eDialogItems.Manual,
                        Text = LanguageResources.Manual,
                    },
                    new ContextItem
                    {
                        Icon = "ic_away",
                        Id = eDialogItems.Away,
                        Text = LanguageResources.Away,
                    },
                    new ContextItem
                    {
                        Icon = "ic_boost",
                        Id = eDialogItems.Boost,
                        Text = LanguageResources.Boost,
                    },
                    new ContextItem
                    {
                        Icon = "ic_eco",
                        Id = eDialogItems.Eco,
                        Text = LanguageResources.Eco,
                    },
                    new ContextItem
                    {
                        Icon = "ic_frost",
                        Id = eDialogItems.Frost,
                        Text = LanguageResources.Frost,
                    },
                },
            };

            // Three of the six modes from ModeMenuContext. The three that remain keep their icons
            // and relative order.
            ModeMenuStorageHeaterContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Same Id, icon and text as the Timer entry of ModeMenuContext, built as a
                        // separate object.
                        Icon = "ic_shedule",
                        Id = eDialogItems.Timer,
                        Text = LanguageResources.Timer,
                    },
                    new ContextItem
                    {
                        Icon = "ic_boost",
                        Id = eDialogItems.Boost,
                        Text = LanguageResources.Boost,
                    },
                    new ContextItem
                    {
                        Icon = "ic_frost",
                        Id = eDialogItems.Frost,
                        Text = LanguageResources.Frost,
                    },
                },
            };

            // Sets only Title and TitleColor. It assigns no ItemList and no IsTitleVisible, so
            // both keep whatever Context gives them by default.
            PowerLoadingContext = new Context()
            {
                Title = LanguageResources.PowerLoadingButtonTitle,
                TitleColor = "#D62945",
            };

            // The eight product variants share one layout of five entries. Position 3 is unlink
            // when linked and link when not. Position 5 is Release when claimed and Claim when
            // not. Positions 1 and 4 get Opacity 0.3 when not connected. Example: claimed, not
            // connected, linked gives override (0.3), rename, unlink, save (0.3), release.
            ProductClaimedConnectedAndLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Claimed, connected and linked, so no entry in this menu sets Opacity or
                        // IsEnabled.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link_off",
                        Id = eDialogItems.UnlinkFromWallController,
                        Text = LanguageResources.UnlinkFromWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.ReleaseOwnership,
                    },
                },
            };

            // Differs from the connected-and-linked menu above only at position 3, which uses the
            // "ic_link" icon and the LinkToWallController Id.
            ProductClaimedConnectedAndNotLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Connected, so the override entry here is left at full defaults, with no
                        // Opacity set.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link",
                        Id = eDialogItems.LinkToWallController,
                        Text = LanguageResources.LinkToWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.ReleaseOwnership,
                    },
                },
            };

            // Not connected, so positions 1 and 4 (override and save) set Opacity 0.3. IsEnabled
            // is not set on them, unlike ProductContextNoProductsYet, so whether they still
            // respond depends on ContextItem's default.
            ProductClaimedNotConnectedAndLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Opacity 0.3 marks this entry as dimmed because the product is not
                        // connected.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link_off",
                        Id = eDialogItems.UnlinkFromWallController,
                        Text = LanguageResources.UnlinkFromWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.ReleaseOwnership,
                    },
                },
            };

            // Claimed, not connected, not linked: override (0.3), rename, link, save (0.3),
            // release.
            ProductClaimedNotConnectedAndNotLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Same dimming as the other not-connected variants: Opacity only, with
                        // IsEnabled not set.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link",
                        Id = eDialogItems.LinkToWallController,
                        Text = LanguageResources.LinkToWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.ReleaseOwnership,
                    },
                },
            };

            // Menu for the product list as a whole rather than one product. Its release entry uses
            // the Release text, not the ReleaseOwnership text used by the per-product menus.
            ProductContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // The Id RemoveProduct carries the text ClearProductList, so renaming the
                        // text resource does not affect which Id is reported.
                        Icon = "ic_delete",
                        Id = eDialogItems.RemoveProduct,
                        Text = LanguageResources.ClearProductList,
                    },
                    new ContextItem
                    {
                        Icon = "ic_add_circle",
                        Id = eDialogItems.AddNewProduct,
                        Text = LanguageResources.AddNewProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.Release,
                    },
                },
            };

            // Four entries instead of ProductContext's three; a Claim entry is added at the end.
            // Only AddNewProduct stays at its defaults. The other three set IsEnabled false and
            // Opacity 0.3.
            ProductContextNoProductsYet = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Both IsEnabled false and Opacity 0.3 are set here, the same pair used on
                        // the other disabled entries in this class.
                        Icon = "ic_delete",
                        Id = eDialogItems.RemoveProduct,
                        Text = LanguageResources.ClearProductList,
                        IsEnabled = false,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_add_circle",
                        Id = eDialogItems.AddNewProduct,
                        Text = LanguageResources.AddNewProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.Release,
                        IsEnabled = false,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.Claim,
                        IsEnabled = false,
                        Opacity = 0.3,
                    },
                },
            };

            // Not claimed, connected, linked: the same as the claimed counterpart except that
            // position 5 is Claim, with the ClaimOwnership text and the "ic_claim" icon.
            ProductNotClaimedConnectedAndLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Connected, so this override entry has no Opacity set.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link_off",
                        Id = eDialogItems.UnlinkFromWallController,
                        Text = LanguageResources.UnlinkFromWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.ClaimOwnership,
                    },
                },
            };

            // Not claimed, connected, not linked: override, rename, link, save, claim, with
            // nothing dimmed.
            ProductNotClaimedConnectedAndNotLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Same override entry as in every connected product variant, with no
                        // Opacity.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link",
                        Id = eDialogItems.LinkToWallController,
                        Text = LanguageResources.LinkToWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.ClaimOwnership,
                    },
                },
            };
            // Not claimed, not connected, linked: override (0.3), rename, unlink, save (0.3),
            // claim.
            ProductNotClaimedNotConnectedAndLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Dimmed because the product is not connected, using Opacity only.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link_off",
                        Id = eDialogItems.UnlinkFromWallController,
                        Text = LanguageResources.UnlinkFromWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.ClaimOwnership,
                    },
                },
            };
            // Not claimed, not connected, not linked: override (0.3), rename, link, save (0.3),
            // claim. This is the last of the eight combinations.
            ProductNotClaimedNotConnectedAndNotLinkedToWallControllerContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Position 1 is dimmed here like every other not-connected variant.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link",
                        Id = eDialogItems.LinkToWallController,
                        Text = LanguageResources.LinkToWallController,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.ClaimOwnership,
                    },
                },
            };

            // Three entries: rename, unlink and release. There is no override, save or link entry,
            // so the layout of the eight product variants does not apply.
            ProductWallControllerClaimedContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Rename comes first here, whereas in the eight product variants it comes
                        // second, after override.
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link_off",
                        Id = eDialogItems.UnlinkFromWallController,
                        Text = LanguageResources.UnlinkProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.ReleaseOwnership,
                    },
                },
            };

            // Same as ProductWallControllerClaimedContext except that the last entry is Claim,
            // with the ClaimOwnership text.
            ProductWallControllerNotClaimedContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Entries here set no Opacity or IsEnabled.
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_link_off",
                        Id = eDialogItems.UnlinkFromWallController,
                        Text = LanguageResources.UnlinkProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.ClaimOwnership,
                    },
                },
            };

            // Save comes before override here, the reverse of the product menus, where override is
            // the first entry.
            ProfileConfigurationContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Same Id, icon and text as the save entries in the product menus, so the
                        // Id alone does not reveal which menu produced it.
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                },
            };

            // One-entry variant of ProfileConfigurationContext that keeps only the save action.
            ProfileConfigurationContextServerProfile = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Built as a separate object from ProfileConfigurationContext's save
                        // entry, with the same values.
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                },
            };

            // Five profile actions: apply, rename, edit, copy, delete. Rename and edit both use
            // "ic_edit", so the Id is the only field that separates them.
            ProfileDetailsContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Fully enabled here. ProfileDetailsNoProductContext is the copy that
                        // turns this entry off.
                        Icon = "ic_over",
                        Id = eDialogItems.ApplyProfileToConnectedProduct,
                        Text = LanguageResources.ApplyProfileToConnectedProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProfile,
                        Text = LanguageResources.RenameProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.EditProfile,
                        Text = LanguageResources.EditProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_file_copy",
                        Id = eDialogItems.MakeACopy,
                        Text = LanguageResources.MakeACopy,
                    },
                    new ContextItem
                    {
                        Icon = "ic_delete",
                        Id = eDialogItems.DeleteProfile,
                        Text = LanguageResources.DeleteProfile,
                    },
                },
            };

            // Identical to ProfileDetailsContext except that the first entry also sets IsEnabled
            // false and Opacity 0.3.
            ProfileDetailsNoProductContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Disabled and dimmed together, matching the apply entry of
                        // DefaultProfileDetailsNoProductContext.
                        Icon = "ic_over",
                        Id = eDialogItems.ApplyProfileToConnectedProduct,
                        Text = LanguageResources.ApplyProfileToConnectedProduct,
                        IsEnabled = false,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProfile,
                        Text = LanguageResources.RenameProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.EditProfile,
                        Text = LanguageResources.EditProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_file_copy",
                        Id = eDialogItems.MakeACopy,
                        Text = LanguageResources.MakeACopy,
                    },
                    new ContextItem
                    {
                        Icon = "ic_delete",
                        Id = eDialogItems.DeleteProfile,
                        Text = LanguageResources.DeleteProfile,
                    },
                },
            };

            // Four text-only durations: thirty minutes, one, two and four hours. There is no
            // three-hour entry. The hour Ids match AdditionalExtraChargeContext, but the text
            // comes from different resources (OneHour, TwoHours, FourHours rather than OneH, TwoH,
            // FourH).
            RunBackDurationContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // ThirtyMins appears only in this menu, so among these four entries it is
                        // the one Id that does not also occur in AdditionalExtraChargeContext.
                        IsIconVisible = false,
                        Id = eDialogItems.ThirtyMins,
                        Text = LanguageResources.ThirtyMins,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.OneHours,
                        Text = LanguageResources.OneHour,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.TwoHours,
                        Text = LanguageResources.TwoHours,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.FourHours,
                        Text = LanguageResources.FourHours,
                    },
                },
            };

            // Two schedule actions. Reset uses the "ic_over" icon, the same one used by the
            // override and apply entries elsewhere.
            ScheduleMenuContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Edit uses "ic_edit", shared with the rename and edit entries in other
                        // menus.
                        Icon = "ic_edit",
                        Id = eDialogItems.EditSchedule,
                        Text = LanguageResources.EditSchedule,
                    },
                    new ContextItem
                    {
                        Icon = "ic_over",
                        Id = eDialogItems.ResetSchedule,
                        Text = LanguageResources.ResetSchedule,
                    },
                },
            };

            // One-entry counterpart of DeselectAllContext, with the same icon but a different Id
            // and text.
            SelectAllContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Id SelectAll with text SelectAll; there are no flags or opacity.
                        Icon = "ic_select_all",
                        Id = eDialogItems.SelectAll,
                        Text = LanguageResources.SelectAll,
                    },
                },
            };

            // The storage heater layout has four entries: override, rename, save, then release or
            // claim. It is the product layout without the link or unlink position.
            StorageHeaterClaimedAndConnectedContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Claimed and connected, so none of the four entries sets Opacity.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.ReleaseOwnership,
                    },
                },
            };

            // Not connected, so override and save get Opacity 0.3. Without a link entry they sit
            // at positions 1 and 3 here, not 1 and 4.
            StorageHeaterClaimedAndNotConnectedContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Only Opacity is set here. IsEnabled is left at its default, as in the
                        // product variants.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                        Opacity = 0.3,
                    },
                    new ContextItem
                    {
                        Icon = "ic_release",
                        Id = eDialogItems.Release,
                        Text = LanguageResources.ReleaseOwnership,
                    },
                },
            };

            // Not claimed and connected: override, rename, save, and Claim in place of Release.
            StorageHeaterNotClaimedAndConnectedContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Entries in this menu set no Opacity or IsEnabled.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.ClaimOwnership,
                    },
                },
            };

            // No entry here sets Opacity or IsEnabled, so this list matches
            // StorageHeaterNotClaimedAndConnectedContext entry for entry. It does not dim override
            // and save the way StorageHeaterClaimedAndNotConnectedContext does.
            StorageHeaterNotClaimedAndNotConnectedContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Built with the same values as the override entry in the connected
                        // storage heater menus.
                        Icon = "ic_over",
                        Id = eDialogItems.OverrideConfigurationWithProfile,
                        Text = LanguageResources.OverrideConfigurationWithProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_edit",
                        Id = eDialogItems.RenameProduct,
                        Text = LanguageResources.RenameProduct,
                    },
                    new ContextItem
                    {
                        Icon = "ic_profilelist",
                        Id = eDialogItems.SaveConfigurationAsProfile,
                        Text = LanguageResources.SaveConfigurationAsProfile,
                    },
                    new ContextItem
                    {
                        Icon = "ic_claim",
                        Id = eDialogItems.Claim,
                        Text = LanguageResources.ClaimOwnership,
                    },
                },
            };

            // Two text-only unit choices, with Fahrenheit first and Celsius second.
            TempUnitContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                         // IsIconVisible false with no Icon, as in the other pick-a-value menus
                         // here.
                         IsIconVisible = false,
                         Id = eDialogItems.Fahrenheit,
                         Text = LanguageResources.Fahrenheit,
                    },
                    new ContextItem
                    {
                         IsIconVisible = false,
                         Id = eDialogItems.Celsius,
                         Text = LanguageResources.Celsius,
                    },
                },
            };

            // Three text-only timer choices: user timer, home all day, out all day.
            TimerMenuContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Ids UserTimer, HomeAllDay and OutAllDay occur only in this menu.
                        IsIconVisible = false,
                        Id = eDialogItems.UserTimer,
                        Text = LanguageResources.UserTimer,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.HomeAllDay,
                        Text = LanguageResources.HomeAllDay,
                    },
                    new ContextItem
                    {
                        IsIconVisible = false,
                        Id = eDialogItems.OutAllDay,
                        Text = LanguageResources.OutAllDay,
                    },
                },
            };

            // Shows its title explicitly and uses the same title colour as the other titled menus.
            // It holds a single confirming entry.
            UnlinkFromWallControllerConfirmationContext = new Context()
            {
                TitleColor = "#D62945",
                Title = LanguageResources.DoYouWantToUnlinkThisProduct,
                IsTitleVisible = true,
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // The Id UnlinkFromWallControllerConfirmation differs from the
                        // UnlinkFromWallController Id on the product menus even though the text is
                        // the same. The Id alone tells this entry apart from those.
                        Icon = "ic_link_off",
                        Id = eDialogItems.UnlinkFromWallControllerConfirmation,
                        Text = LanguageResources.UnlinkFromWallController,
                    },
                },
            };

            // One-entry menu whose icon, "ic_password", is shared with the ViewProfile entries.
            ViewScheduleMenuContext = new Context()
            {
                ItemList = new ObservableCollection<ContextItem>()
                {
                    new ContextItem
                    {
                        // Id ViewSchedule occurs only in this menu.
                        Icon = "ic_password",
                        Id = eDialogItems.ViewSchedule,
                        Text = LanguageResources.ViewSchedule,
                    },
                },
            };
        }
    }
}
