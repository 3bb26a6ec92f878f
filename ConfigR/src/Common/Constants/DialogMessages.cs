/*
 * Builds a fixed catalogue of pop-up dialog presets. Each public member is a DialogMessage filled
 * with localized title and body text, button labels and visibility, optional button color and bold
 * styling, an image name, and link settings. Constructing a DialogMessages instance runs every
 * initializer once, in declaration order, and reads each text from LanguageResources at that
 * moment. The strings therefore reflect the culture active when the instance is built. Reading a
 * member returns the same object every time, so changing a property on it affects every later
 * reader of that instance. The class holds no logic and only supplies values.
 */
using ConfigR.Model;
using ConfigR.Resx;
using Xamarin.Forms;

namespace ConfigR.Common.Constants
{
    /// <summary>
    /// The members are public instance fields, not static or readonly, so code holding an instance
    /// can replace a preset outright; only the two get-only properties further down block that. In
    /// most two-button presets Button1 carries the backing-out label (Cancel, No, Maybe later, Not
    /// now) and Button2 the action. Button2 is usually given a color string and bold text.
    /// </summary>
    public class DialogMessages
    {
        /// <summary>
        /// This is the only preset here with an external link. HasExternalLink switches it on,
        /// ExternalLinkText is the localized label, ExternalLinkValue the target address, and
        /// HyperlinkAlignment centres it. ImageSource is a plain image name string, so a missing or
        /// renamed image is not caught at compile time.
        /// </summary>
        public DialogMessage AccountBlocked = new DialogMessage
        {
            Title = LanguageResources.AccountBlocked,
            Detail = LanguageResources.AccountBlockedDetail,
            ImageSource = "gr_alert",
            ExternalLinkText = LanguageResources.ContactSupport,
            ExternalLinkValue = "https://www.vendor.example/support",
            HyperlinkAlignment = TextAlignment.Center,
            HasExternalLink = true,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// This is the tooltip pattern with an in-app link. HasInternalLink enables it,
        /// InternalLinkText is the label, and InternalLinkValue is a plain string naming the
        /// target, which the compiler cannot check. Detail and link are both start-aligned, so the
        /// body text and its link line up.
        /// </summary>
        public DialogMessage AdaptiveStartTooltip = new DialogMessage
        {
            Title = LanguageResources.AdaptiveStart,
            Detail = LanguageResources.AdaptiveStartDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true,
            InternalLinkText = LanguageResources.LearnMore,
            InternalLinkValue = "AdaptiveStartInfoPage",
            HyperlinkAlignment = TextAlignment.Start,
            HasInternalLink = true
        };
        /// <summary>
        /// Single-button notices like this set only Title, Detail and Button1. Every property not
        /// named keeps whatever default DialogMessage gives it, including image, alignment and
        /// background-click behaviour.
        /// </summary>
        public DialogMessage AddAppliance_AlreadyAdded = new DialogMessage
        {
            Title = LanguageResources.AlreadyHaveAccessTitle,
            Detail = LanguageResources.AlreadyHaveAccessDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Same one-button shape as the entry above; only the resource strings it reads differ.
        /// </summary>
        public DialogMessage AddAppliance_AlreadyLinkedToWallController = new DialogMessage
        {
            Title = LanguageResources.AlreadyLinkedToWallController,
            Detail = LanguageResources.AlreadyLinkedToWallControllerDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Retry pattern: Button1 is Cancel and Button2 is Try again, styled with the shared color
        /// string and bold. The same shape recurs for the linking, invalid ID, profile and
        /// Bluetooth failures below.
        /// </summary>
        public DialogMessage AddAppliance_ErrorOccurredAddingAppliance = new DialogMessage
        {
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.CouldNotAddApplianceDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Differs from the add-appliance retry above only in its strings and in
        /// CloseWhenBackgroundIsClicked being set explicitly to false, instead of being left at
        /// DialogMessage's default.
        /// </summary>
        public DialogMessage AddAppliance_ErrorOccurredLinkingProducts = new DialogMessage
        {
            Title = LanguageResources.CouldNotLinkProducts,
            Detail = LanguageResources.CouldNotLinkProductsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true,
            CloseWhenBackgroundIsClicked = false
        };
        /// <summary>
        /// Offers Try again after a rejected ID or PIN. A separate get-only preset further down
        /// covers an invalid appliance ID with a single OK button and an error image instead.
        /// </summary>
        public DialogMessage AddAppliance_InvaidApplianceID = new DialogMessage
        {
            Title = LanguageResources.InvalidIDOrPin,
            Detail = LanguageResources.InvaildIDOrPinDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// One-button notice that reads the InvalidProductType strings, with no retry offered.
        /// </summary>
        public DialogMessage AddAppliance_TriedToAddWallControllerToWallController = new DialogMessage
        {
            Title = LanguageResources.InvalidProductType,
            Detail = LanguageResources.InvalidProductTypeDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// First of three disconnect confirmations (adding, connecting, linking) that share one
        /// layout: Cancel on Button1 and a styled Disconnect on Button2. Only the title and detail
        /// resources differ between them.
        /// </summary>
        public DialogMessage AddProductDisconnect = new DialogMessage
        {
            Title = LanguageResources.AddingAProductDisconnectTitle,
            Detail = LanguageResources.AddingAProductDisconnectDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.Disconnect,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Same Cancel / Try again layout as the appliance retry presets, here for a failed profile
        /// add.
        /// </summary>
        public DialogMessage AddProfile_ErrorOccurredAddingProfile = new DialogMessage
        {
            Title = LanguageResources.CouldNotAddProfile,
            Detail = LanguageResources.CouldNotAddProfileDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Paired with ProfileNameAlreadyExists further down. Both only acknowledge the clash, with
        /// a single OK button.
        /// </summary>
        public DialogMessage ApplianceNameAlreadyExists = new DialogMessage
        {
            Title = LanguageResources.ApplianceNameAlreadyExistsTitle,
            Detail = LanguageResources.ApplianceNameAlreadyExistsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Only informs the user. Unlike the location-services preset below, it offers no second
        /// button.
        /// </summary>
        public DialogMessage BLEPleaseEnableBluetooth = new DialogMessage
        {
            Title = LanguageResources.TurnOnYourBluetoothTitle,
            Detail = LanguageResources.TurnOnYourBluetoothDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Matches the retry layout in shape, but Button2 reads LanguageResources.OpenSettings
        /// instead of TryAgain. That label is the only thing marking this as a route to device
        /// settings.
        /// </summary>
        public DialogMessage CannotConnectToProductLocationServiceMustBeEnabled = new DialogMessage
        {
            Title = LanguageResources.CannotConnectToProduct,
            Detail = LanguageResources.CannotConnectToProductDetailLocationServices,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.OpenSettings,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Internal-link tooltip like AdaptiveStartTooltip. It sets no DetailAlignment or
        /// HyperlinkAlignment, so both fall back to DialogMessage's defaults.
        /// </summary>
        public DialogMessage ChargeAlgorithmTooltip = new DialogMessage
        {
            Title = LanguageResources.ChargeAlgorithm,
            Detail = LanguageResources.ChargeAlgorithmDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true,
            InternalLinkText = LanguageResources.LearnMore,
            HasInternalLink = true,
            InternalLinkValue = "ChargeSettingsInfoPage"
        };
        /// <summary>
        /// OK-only failure notice. Unlike the add and link failures above, it offers no retry.
        /// </summary>
        public DialogMessage ClaimProduct_ErrorOccurredClaimingProduct = new DialogMessage
        {
            Title = LanguageResources.CouldNotClaimProducts,
            Detail = LanguageResources.CouldNotClaimProductsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Yes/No confirmation: No sits on Button1 and Yes on Button2. Neither button gets a color
        /// or bold, unlike most two-button presets.
        /// </summary>
        public DialogMessage ConfirmCancel = new DialogMessage
        {
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.AreYouSureYouWantToCancel,
            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };
        /// <summary>
        /// Identical to ConfirmCancel except for the detail string, which reads the power-rating
        /// variant.
        /// </summary>
        public DialogMessage ConfirmCancelPowerRating = new DialogMessage
        {
            Title = LanguageResources.AreYouSureTitle,
            Detail = LanguageResources.AreYouSureYouWantToCancelPowerRating,
            Button1Visible = true,
            Button1Text = LanguageResources.NoUppercase,
            Button2Visible = true,
            Button2Text = LanguageResources.YesUppercase
        };
        /// <summary>
        /// Second of the disconnect confirmations, with the same layout as AddProductDisconnect.
        /// </summary>
        public DialogMessage ConnectToProductDisconnect = new DialogMessage
        {
            Title = LanguageResources.ConnectToProductDisconnectTitle,
            Detail = LanguageResources.ConnectToProductDisconnectDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.Disconnect,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// From here, several failure notices (configuration, profile delete, schedule update,
        /// account delete) use the plain one-button OK shape.
        /// </summary>
        public DialogMessage CouldNotApplyConfiguration = new DialogMessage
        {
            Title = LanguageResources.CouldNotApplyConfigurationToProduct,
            Detail = LanguageResources.CouldNotApplyConfigurationToProductDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage CouldNotDeleteProfile = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteProfile,
            Detail = LanguageResources.SomethingWentWrongDeletingProfile,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage CouldNotUpdateSchedule = new DialogMessage
        {
            Title = LanguageResources.CouldNotUpdateSchedule,
            Detail = LanguageResources.SomethingWentWrongUpdatingSchedule,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage DeleteAccount_Error = new DialogMessage
        {
            Title = LanguageResources.CouldNotDeleteAccount,
            Detail = LanguageResources.CouldNotDeleteAccountDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Button2 reuses the Title resource as its label, so the confirm button repeats the
        /// heading. DeleteProfiles below does the same with the plural strings.
        /// </summary>
        public DialogMessage DeleteProfile = new DialogMessage
        {
            Title = LanguageResources.DeleteProfile,
            Detail = LanguageResources.DeleteProfileDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.DeleteProfile,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        public DialogMessage DeleteProfiles = new DialogMessage
        {
            Title = LanguageResources.DeleteProfiles,
            Detail = LanguageResources.DeleteProfilesDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.DeleteProfiles,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Retry layout with background-click closing turned off. Button2 gets the color string but
        /// no IsBold, so its weight is whatever DialogMessage defaults to.
        /// </summary>
        public DialogMessage DeviceConnectionHasBeenLost = new DialogMessage
        {
            Title = LanguageResources.DeviceConnectionHasBeenLost,
            Detail = LanguageResources.DeviceConnectionHasBeenLostDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            CloseWhenBackgroundIsClicked = false
        };
        /// <summary>
        /// A single Settings button, with Button2Visible stated as false and background-click
        /// closing off. Button1 is the only button this preset makes visible.
        /// </summary>
        public DialogMessage DeviceHasLostBondInformation = new DialogMessage
        {
            Title = LanguageResources.CantConnectToApplianceBLEBondingError,
            Detail = LanguageResources.CantConnectToApplianceBLEBondingError,
            Button1Visible = true,
            Button1Text = LanguageResources.Settings,
            Button2Visible = false,
            CloseWhenBackgroundIsClicked = false
        };
        /// <summary>
        /// OK-only notice for a failed profile edit. The logging-preferences failure further down
        /// is a separate get-only preset with an image.
        /// </summary>
        public DialogMessage EditProfile_ErrorOccurredEditingProfile = new DialogMessage
        {
            Title = LanguageResources.CouldNotEditYourProfile,
            Detail = LanguageResources.SomethingWentWrongEditingYourProfile,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Informational counterpart to CannotConnectToProductLocationServiceMustBeEnabled. It has
        /// only OK and no settings button.
        /// </summary>
        public DialogMessage EnableLocationServices = new DialogMessage
        {
            Title = LanguageResources.EnableLocationServices,
            Detail = LanguageResources.EnableLocationServicesDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// First of three InvalidPeriod notices, with PeriodAlreadyExistsForSelectedTimeRange and
        /// StandAndEndTimesCannotBeEqual further down. All three share the title and differ only in
        /// Detail.
        /// </summary>
        public DialogMessage EndTimeCannotBeBeforeStartTime = new DialogMessage
        {
            Title = LanguageResources.InvalidPeriod,
            Detail = LanguageResources.EndTimeCannotBeBeforeStartTime,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Bluetooth connection failures: this and the next three presets share
        /// CantConnectToApplianceBLETitle and the retry layout, differing in Detail. Only the
        /// scan-start variant also sets an image.
        /// </summary>
        public DialogMessage ErrorBLE = new DialogMessage
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Same as ErrorBLE apart from the detail resource, which reads the PeerRemoved variant.
        /// </summary>
        public DialogMessage ErrorBLEPeerRemoved = new DialogMessage
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEPeerRemovedDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Adds ImageSource, an image name string, on top of the shared Bluetooth retry layout.
        /// </summary>
        public DialogMessage ErrorBLEStartScanError = new DialogMessage
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEStartScanError,
            ImageSource = "gr_pop_hub_error",
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Last Bluetooth retry preset, reading the scan-timeout detail.
        /// </summary>
        public DialogMessage ErrorBLETimeout = new DialogMessage
        {
            Title = LanguageResources.CantConnectToApplianceBLETitle,
            Detail = LanguageResources.CantConnectToApplianceBLEScanTimeout,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Uses Maybe later instead of Cancel on Button1, and a different Button2 color string from
        /// the other retry presets. FirmwareUpdateFailed below uses the same pair.
        /// </summary>
        public DialogMessage ErrorDownloadingFile = new DialogMessage
        {
            Title = LanguageResources.ErrorDownloadingFile,
            Detail = LanguageResources.ErrorDownloadingFileDetails,
            Button1Visible = true,
            Button1Text = LanguageResources.MaybeLater,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#FFCA38",
            Button2IsBold = true
        };
        /// <summary>
        /// Shares the CouldNotLogIn title with the next preset. The Detail is what separates a
        /// general login failure from the BrowserWithCustomTabsMissing case.
        /// </summary>
        public DialogMessage ErrorLoggingIn = new DialogMessage
        {
            Title = LanguageResources.CouldNotLogIn,
            Detail = LanguageResources.CouldNotLoginDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage ErrorLoggingInNoSystemBrowser = new DialogMessage
        {
            Title = LanguageResources.CouldNotLogIn,
            Detail = LanguageResources.BrowserWithCustomTabsMissing,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };
        /// <summary>
        /// Confirmation form: Cancel plus a styled Factory reset action that reuses the title
        /// resource. FactoryResetTooltip below shows the same title and detail with just a styled
        /// OK, so editing FactoryResetDesc changes both.
        /// </summary>
        public DialogMessage FactoryReset = new DialogMessage
        {
            Title = LanguageResources.FactoryReset,
            Detail = LanguageResources.FactoryResetDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.FactoryReset,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        public DialogMessage FactoryResetTooltip = new DialogMessage
        {
            Title = LanguageResources.FactoryReset,
            Detail = LanguageResources.FactoryResetDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// Shares the title of the other factory reset presets but has its own detail resource and
        /// a plain OK.
        /// </summary>
        public DialogMessage FactoryResetUnavailable = new DialogMessage
        {
            Title = LanguageResources.FactoryReset,
            Detail = LanguageResources.FactoryResetUnavailableDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Shares the UpdateFailed title with the UpdateFailed preset near the end. This one reads
        /// UpdateFailedDetail rather than UpdateFailedDesc and uses the other Button2 color string.
        /// </summary>
        public DialogMessage FirmwareUpdateFailed = new DialogMessage
        {
            Title = LanguageResources.UpdateFailed,
            Detail = LanguageResources.UpdateFailedDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.MaybeLater,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#FFCA38",
            Button2IsBold = true
        };
        /// <summary>
        /// Third disconnect confirmation, for linking a wall controller.
        /// </summary>
        public DialogMessage LinkProductDisconnect = new DialogMessage
        {
            Title = LanguageResources.LinkingAWallControllerDisconnectTitle,
            Detail = LanguageResources.LinkingAWallControllerDisconnectDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.Disconnect,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Two-button confirmation with Cancel and a styled LinkProduct action.
        /// </summary>
        public DialogMessage LinkToAProduct = new DialogMessage
        {
            Title = LanguageResources.LinkToAProduct,
            Detail = LanguageResources.LinkToAProductDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.LinkProduct,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Third internal-link tooltip, with the same start alignment for detail and link as
        /// AdaptiveStartTooltip.
        /// </summary>
        public DialogMessage LockAdvanceButtonTooltip = new DialogMessage
        {
            Title = LanguageResources.AdvanceRule,
            Detail = LanguageResources.LockAdvanceButtonDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true,
            InternalLinkText = LanguageResources.LearnMore,
            InternalLinkValue = "AdvanceInfoPage",
            HyperlinkAlignment = TextAlignment.Start,
            HasInternalLink = true
        };
        /// <summary>
        /// Tooltip pattern without a link: a single OK button given the color string and bold, here
        /// with start-aligned detail. The boost temperature, open window, RF mode, setback and
        /// Wi-Fi tooltips follow this same shape.
        /// </summary>
        public DialogMessage LockBoostDurationTooltip = new DialogMessage
        {
            Title = LanguageResources.LockBoostDuration,
            Detail = LanguageResources.LockBoostDurationDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        public DialogMessage LockBoostTemperatureTooltip = new DialogMessage
        {
            Title = LanguageResources.LockBoostTemperature,
            Detail = LanguageResources.LockBoostTemperatureDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// OK-only notice with no retry.
        /// </summary>
        public DialogMessage NoInternet = new DialogMessage
        {
            Title = LanguageResources.NoInternetConnection,
            Detail = LanguageResources.NoInternetConnectionDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage OpenWindowDetectionTooltip = new DialogMessage
        {
            Title = LanguageResources.OpenWindowDetection,
            Detail = LanguageResources.OpenWindowDetectionDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// Offers Connect on Button2. The two variants that follow keep the OptionUnavailable title
        /// but carry lock-specific details and only an OK.
        /// </summary>
        public DialogMessage OptionUnavailable = new DialogMessage
        {
            Title = LanguageResources.OptionUnavailable,
            Detail = LanguageResources.OptionUnavailableDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.Connect,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        public DialogMessage OptionUnavailableAdvanceLocked = new DialogMessage
        {
            Title = LanguageResources.OptionUnavailable,
            Detail = LanguageResources.AdvanceButtonIsLocked,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage OptionUnavailableBoostTemperatureAndDurationLocked = new DialogMessage
        {
            Title = LanguageResources.OptionUnavailable,
            Detail = LanguageResources.BoostTemperatureAndDurationLocked,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };

        /// <summary>
        /// Exposed as a get-only auto-property rather than a field, so the reference cannot be
        /// reassigned from outside. Its initializer runs once per DialogMessages instance, like the
        /// fields, so every read returns the same object. It also sets an error image name.
        /// </summary>
        public DialogMessage AddApplicance_InvalidApplicanceIdEntered { get; } = new DialogMessage()
        {
            Title = LanguageResources.CouldNotAddAppliance,
            Detail = LanguageResources.PleaseEnterAValidApplianceId,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };

        /// <summary>
        /// Same get-only property form and error image as the preset above, for a failed
        /// logging-preferences update.
        /// </summary>
        public DialogMessage EditProfile_ErrorOccurredUpdatingLoggingPreferences { get; } = new DialogMessage()
        {
            Title = LanguageResources.CouldNotUpdateLoggingPreferences,
            Detail = LanguageResources.CouldNotUpdateLoggingPreferencesDetail,
            ImageSource = "gr_pop_error",
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
        };

        /// <summary>
        /// The email lookup failure and the format error that follows are each a plain OK notice.
        /// </summary>
        public DialogMessage EmailNotFound = new DialogMessage
        {
            Title = LanguageResources.EmailAddNotFound,
            Detail = LanguageResources.EmailAddNotFoundMessage,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage InvalidEmail = new DialogMessage
        {
            Title = LanguageResources.InvalidEmail,
            Detail = LanguageResources.InvalidEmailMessage,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Second InvalidPeriod notice, for a time range that clashes with an existing period.
        /// </summary>
        public DialogMessage PeriodAlreadyExistsForSelectedTimeRange = new DialogMessage
        {
            Title = LanguageResources.InvalidPeriod,
            Detail = LanguageResources.TimePeriodAlreadyExists,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Styled-OK tooltip with no DetailAlignment, so detail alignment is DialogMessage's
        /// default. The power loading, room temperature offset, slave heater mode and temperature
        /// unit tooltips share this form.
        /// </summary>
        public DialogMessage PINLockTooltip = new DialogMessage
        {
            Title = LanguageResources.PINLock,
            Detail = LanguageResources.PINLockDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// Puts NotNow on Button1 and a styled Settings on Button2. This makes it the two-button
        /// counterpart to the settings-only DeviceHasLostBondInformation.
        /// </summary>
        public DialogMessage PleaseEnableCameraPermissions = new DialogMessage
        {
            Title = LanguageResources.PermissionsRequiredTitle,
            Detail = LanguageResources.CameraPermissionsRequiredDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.NotNow,
            Button2Visible = true,
            Button2Text = LanguageResources.Settings,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        public DialogMessage PowerLoadingTooltip = new DialogMessage
        {
            Title = LanguageResources.PowerLoading,
            Detail = LanguageResources.PowerLoadingDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// Reads the FirmwareUpdateAvailable strings rather than strings matching its own member
        /// name. MaybeLater defers, and UpdateNow is the styled action.
        /// </summary>
        public DialogMessage ProductUpdateRequired = new DialogMessage
        {
            Title = LanguageResources.FirmwareUpdateAvailable,
            Detail = LanguageResources.FirmwareUpdateAvailableDescription,
            Button1Visible = true,
            Button1Text = LanguageResources.MaybeLater,
            Button2Visible = true,
            Button2Text = LanguageResources.UpdateNow,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        public DialogMessage ProfileNameAlreadyExists = new DialogMessage
        {
            Title = LanguageResources.ProfileNameAlreadyExistsTitle,
            Detail = LanguageResources.ProfileNameAlreadyExistsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// The ownership and product-management failures from here (release, remove, request
        /// ownership, rename) are each a plain OK notice.
        /// </summary>
        public DialogMessage ReleaseProduct_ErrorOccurredReleasingProduct = new DialogMessage
        {
            Title = LanguageResources.CouldNotReleaseProducts,
            Detail = LanguageResources.CouldNotReleaseProductsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage RemoveProduct_ErrorOccurredCRemovingProduct = new DialogMessage
        {
            Title = LanguageResources.CouldNotRemoveProducts,
            Detail = LanguageResources.CouldNotRemoveProductsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage RequestOwnership_ErrorOccurredRequesting = new DialogMessage
        {
            Title = LanguageResources.CouldNotRequestOwnership,
            Detail = LanguageResources.ErrorRequestingOwnership,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage RenameAppliance_ErrorOccurredRenamingAppliance = new DialogMessage
        {
            Title = LanguageResources.CouldNotRenameAppliance,
            Detail = LanguageResources.CouldNotRenameApplianceDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage RenameProfile_ErrorOccurredRenamingProfile = new DialogMessage
        {
            Title = LanguageResources.CouldNotRenameProfile,
            Detail = LanguageResources.CouldNotRenameProfileDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// The button labels spell out both meanings (NoCancel / YesReset) instead of the bare
        /// No/Yes used by ConfirmCancel. Button2 is also styled here.
        /// </summary>
        public DialogMessage ResetScheduleConfirmation = new DialogMessage
        {
            Title = LanguageResources.ResetSchedule,
            Detail = LanguageResources.ResetScheduleConfirmation,
            Button1Visible = true,
            Button1Text = LanguageResources.NoCancel,
            Button2Visible = true,
            Button2Text = LanguageResources.YesReset,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        public DialogMessage RFModuleTooltip = new DialogMessage
        {
            Title = LanguageResources.RFMode,
            Detail = LanguageResources.RFModeDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        public DialogMessage RoomTemperatureOffsetTooltip = new DialogMessage
        {
            Title = LanguageResources.RoomTemperatureOffset,
            Detail = LanguageResources.RoomTemperatureOffsetDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        public DialogMessage SetbackTooltip = new DialogMessage
        {
            Title = LanguageResources.Setback,
            Detail = LanguageResources.SetbackDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// Cancel plus a styled SignOut action.
        /// </summary>
        public DialogMessage SignOut = new DialogMessage
        {
            Title = LanguageResources.SignOutTitle,
            Detail = LanguageResources.SignOutMessage,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.SignOut,
            Button2TextColor = "#0098D6",
            Button2IsBold = true  
        };
        public DialogMessage SlaveHeaterModeTooltip = new DialogMessage
        {
            Title = LanguageResources.SlaveHeaterMode,
            Detail = LanguageResources.SlaveHeaterModeDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// Third InvalidPeriod notice, for equal start and end times.
        /// </summary>
        public DialogMessage StandAndEndTimesCannotBeEqual = new DialogMessage
        {
            Title = LanguageResources.InvalidPeriod,
            Detail = LanguageResources.StartAndEndTimesCannotBeEqual,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// The two ownership-transfer notices share a title. This one covers a general error, and
        /// the next reads the Unauthorised resource.
        /// </summary>
        public DialogMessage TransferOwnership_ErrorOccurredTransferring = new DialogMessage
        {
            Title = LanguageResources.CouldNotTransferOwnership,
            Detail = LanguageResources.TransferOwnershipError,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage TransferOwnership_Unauthorized = new DialogMessage
        {
            Title = LanguageResources.CouldNotTransferOwnership,
            Detail = LanguageResources.Unauthorised,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        public DialogMessage TemperatureUnitTooltip = new DialogMessage
        {
            Title = LanguageResources.TemperatureUnit,
            Detail = LanguageResources.TemperatureUnitDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
        /// <summary>
        /// OK-only notice for a profile type the app cannot handle.
        /// </summary>
        public DialogMessage UnknownProfileType = new DialogMessage
        {
            Title = LanguageResources.UnknownProfileType,
            Detail = LanguageResources.UnknownProfileTypeDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Confirmation before unlinking, with a styled Unlink on Button2.
        /// UnlinkProduct_ErrorOccurredUnlinkingProduct below is the OK-only failure notice for the
        /// same action.
        /// </summary>
        public DialogMessage UnlinkProduct = new DialogMessage
        {
            Title = LanguageResources.UnlinkProduct,
            Detail = LanguageResources.UnlinkProductAreYouSure,
            Button1Visible = true,
            Button1Text = LanguageResources.Cancel,
            Button2Visible = true,
            Button2Text = LanguageResources.Unlink,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        public DialogMessage UnlinkProduct_ErrorOccurredUnlinkingProduct = new DialogMessage
        {
            Title = LanguageResources.CouldNotUnlinkProducts,
            Detail = LanguageResources.CouldNotUnlinkProductsDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase
        };
        /// <summary>
        /// Both buttons here are actions: Button1 discards and Button2 saves, so neither label
        /// simply closes the dialog. Background-click closing is left at DialogMessage's default.
        /// </summary>
        public DialogMessage UnsavedChanges = new DialogMessage
        {
            Title = LanguageResources.UnsavedChanges,
            Detail = LanguageResources.UnsavedChangesDetail,
            Button1Visible = true,
            Button1Text = LanguageResources.DiscardChanges,
            Button2Visible = true,
            Button2Text = LanguageResources.SaveChanges,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Same buttons as FirmwareUpdateFailed, but with the common Button2 color string and the
        /// UpdateFailedDesc detail.
        /// </summary>
        public DialogMessage UpdateFailed = new DialogMessage
        {
            Title = LanguageResources.UpdateFailed,
            Detail = LanguageResources.UpdateFailedDesc,
            Button1Visible = true,
            Button1Text = LanguageResources.MaybeLater,
            Button2Visible = true,
            Button2Text = LanguageResources.TryAgain,
            Button2TextColor = "#0098D6",
            Button2IsBold = true
        };
        /// <summary>
        /// Last of the start-aligned styled-OK tooltips.
        /// </summary>
        public DialogMessage WifiTooltip = new DialogMessage
        {
            Title = LanguageResources.WiFi,
            Detail = LanguageResources.WifiDesc,
            DetailAlignment = TextAlignment.Start,
            Button1Visible = true,
            Button1Text = LanguageResources.OKUppercase,
            Button1TextColor = "#0098D6",
            Button1IsBold = true
        };
    }
}
