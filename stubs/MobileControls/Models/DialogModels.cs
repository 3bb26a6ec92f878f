// Stand-in for the MobileControls dialog models: what the CommonDialog and CommonContextDialog pages show
// (MobileControls.Models, MobileControls.Model.ControlModels, MobileControls.Common.CommonDialogContentTypes).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using MobileControls.Model.ControlModels;
using MobileControls.Models.Interfaces;
using Xamarin.Forms;

namespace MobileControls.Models.Interfaces
{
    /// <summary>Content shown in a CommonDialog instead of a plain message.</summary>
    public interface ICommonDialogContent
    {
    }
}

namespace MobileControls.Models
{
    public class CommonDialogConfig
    {
        /// <summary>A dialog with a title and a message (and a banner image when one is named).</summary>
        public CommonDialogConfig(string header, string message, string COBannerIconImageName = "", string messageReference = "", string messageContext = "")
        {
            TitleText = header;
            Message = message;
            Image = string.IsNullOrEmpty(COBannerIconImageName) ? null : COBannerIconImageName;
            MessageReference = messageReference;
            MessageContext = messageContext;
        }

        public CommonDialogConfig(string titleConf, string descriptionConf, string imageSource, string pageName)
            : this(titleConf, descriptionConf, imageSource, pageName, "")
        {
        }

        /// <summary>A dialog showing paragraphs, a time picker or a date picker.</summary>
        public CommonDialogConfig(ICommonDialogContent content, string messageReference = "")
        {
            Content = content;
            MessageReference = messageReference;
        }

        public string TitleText { get; set; }
        public string Message { get; set; }
        public ICommonDialogContent Content { get; set; }
        public string Image { get; set; }
        /// <summary>Where the dialog was opened from (for the log).</summary>
        public string MessageReference { get; set; }
        public string MessageContext { get; set; }
        public List<DialogButton> Buttons { get; set; } = new List<DialogButton>();
        /// <summary>Back (the background tap) closes the dialog.</summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
        /// <summary>A button closes the dialog before its action runs; otherwise the action closes it.</summary>
        public bool CloseAutomaticallyWhenPressingButtons { get; set; } = true;
    }

    public class MultiParagraphContent : ICommonDialogContent
    {
        public ObservableCollection<Paragraph> TextCollection { get; set; } = new ObservableCollection<Paragraph>();
    }

    /// <summary>A paragraph; with a Link it is tappable and runs OpenLinkCommand, or opens the URL or page named.</summary>
    public class Paragraph
    {
        public string Text { get; set; }
        public TextAlignment TextAlignment { get; set; } = TextAlignment.Start;
        public string Link { get; set; }
        public ICommand OpenLinkCommand { get; set; }
    }

    public class TimePickerContent : ICommonDialogContent
    {
        public TimeSpan SelectedTime { get; set; }
    }

    public class DatePickerContent : ICommonDialogContent
    {
        /// <summary>The dates that can be chosen (any date when empty).</summary>
        public IList<DateTime> DateCollection { get; set; } = new List<DateTime>();
        public DateTime SelectedDate { get; set; }
    }
}

namespace MobileControls.Common
{
    public static class CommonDialogContentTypes
    {
        public static Models.MultiParagraphContent GetMultiParagrah() => new Models.MultiParagraphContent();

        public static Models.TimePickerContent GetTimePicker() => new Models.TimePickerContent();

        public static Models.DatePickerContent GetDatePicker() => new Models.DatePickerContent { SelectedDate = DateTime.Today };
    }
}

namespace MobileControls.Model.ControlModels
{
    public class DialogButton
    {
        public string ButtonText { get; set; }
        public bool IsBold { get; set; }
        public Color TextColor { get; set; } = Color.Default;
        public Style Style { get; set; }
        public Func<Task> ButtonAction { get; set; }
    }

    public class ContextDialogConfig
    {
        public string Title { get; set; }
        public Color TitleColor { get; set; } = Color.Default;
        public bool ShowLines { get; set; } = true;
        /// <summary>An item closes the menu before its action runs; otherwise the action closes it.</summary>
        public bool CloseAutomaticallyWhenPressingButtons { get; set; } = true;
        public ObservableCollection<ContextDialogItem> ContextItems { get; set; } = new ObservableCollection<ContextDialogItem>();
    }

    public class ContextDialogItem
    {
        public string Text { get; set; }
        public string Icon { get; set; }
        public bool IsEnabled { get; set; } = true;
        public Func<Task> Action { get; set; }
    }
}
