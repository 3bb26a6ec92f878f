// Stand-in for Acr.UserDialogs: the loading indicator and toasts the app shows, printed as one line each on
// standard output for the text screen ("[loading] ...", "[loading done] ...", "[toast] ...").
using System;

namespace Acr.UserDialogs
{
    public enum MaskType
    {
        Black,
        Gradient,
        None
    }

    public enum ToastPosition
    {
        Top
    }

    /// <summary>A shown loading indicator; Dispose hides it.</summary>
    public interface IProgressDialog : IDisposable
    {
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }
        public TimeSpan Duration { get; set; }
        public ToastPosition Position { get; set; }
        public string Icon { get; set; }

        public ToastConfig SetDuration(int milliseconds)
        {
            Duration = TimeSpan.FromMilliseconds(milliseconds);
            return this;
        }

        public ToastConfig SetPosition(ToastPosition position)
        {
            Position = position;
            return this;
        }

        public ToastConfig SetIcon(string icon)
        {
            Icon = icon;
            return this;
        }
    }

    public interface IUserDialogs
    {
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        void Toast(ToastConfig config);
    }

    public class UserDialogs : IUserDialogs
    {
        public static IUserDialogs Instance { get; set; } = new UserDialogs();

        /// <summary>
        /// This stub ignores onCancel, cancelText and maskType and draws nothing, whereas
        /// Acr.UserDialogs shows a dialog with them.
        /// </summary>
        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var dialog = new ProgressDialog { Title = title, IsShowing = show };
            if (show) Console.WriteLine($"[loading] {title}");
            return dialog;
        }

        public void Toast(ToastConfig config)
        {
            Console.WriteLine($"[toast] {config.Message}");
        }

        class ProgressDialog : IProgressDialog
        {
            public string Title;
            public bool IsShowing;

            public void Dispose()
            {
                if (!IsShowing) return;
                IsShowing = false;
                Console.WriteLine($"[loading done] {Title}");
            }
        }
    }
}
