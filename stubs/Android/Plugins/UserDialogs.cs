// Stand-in for Acr.UserDialogs (not served by NuGet): the dialogs the app opens are kept in
// UserDialogs.Open until the person at the handheld stand-in (or a test) answers them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Acr.UserDialogs
{
    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
    }

    public interface IUserDialogs
    {
        IDisposable Alert(string message, string title = null, string okText = null);
        Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null);
        Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null);
        IDisposable ActionSheet(ActionSheetConfig config);
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true);
    }

    public class ConfirmConfig
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string OkText { get; set; } = "Ok";
        public string CancelText { get; set; } = "Cancel";

        public ConfirmConfig SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public ConfirmConfig SetMessage(string message)
        {
            Message = message;
            return this;
        }

        public ConfirmConfig UseYesNo()
        {
            OkText = "Yes";
            CancelText = "No";
            return this;
        }
    }

    public class ActionSheetOption
    {
        public ActionSheetOption(string text, Action action)
        {
            Text = text;
            Action = action;
        }

        public string Text { get; }
        public Action Action { get; }
    }

    public class ActionSheetConfig
    {
        public string Title { get; set; }
        public IList<ActionSheetOption> Options { get; } = new List<ActionSheetOption>();

        public ActionSheetConfig Add(string text, Action action = null, string icon = null)
        {
            // The icon is dropped and only the text and action are kept, unlike the library, which
            // keeps the icon with the option.
            Options.Add(new ActionSheetOption(text, action));
            return this;
        }
    }

    /// <summary>One open dialog: its kind (alert, confirm, actionsheet, loading), text and choices.</summary>
    public class OpenDialog : IProgressDialog
    {
        internal Action<string> OnAnswer;

        public string Kind { get; internal set; }
        public string Title { get; set; }
        public string Message { get; internal set; }
        public IReadOnlyList<string> Choices { get; internal set; }

        /// <summary>Closes the dialog with one of its choices; false when it has no such choice.</summary>
        public bool Answer(string choice)
        {
            if (!Choices.Contains(choice) || !UserDialogs.Close(this))
                return false;
            OnAnswer?.Invoke(choice);
            return true;
        }

        public void Dispose()
        {
            UserDialogs.Close(this);
        }

        public override string ToString()
        {
            var text = string.IsNullOrEmpty(Message) ? "" : ": " + Message.Replace("\r", "").Replace("\n", " / ");
            return $"-- {Kind} \"{Title}\"{text}" + string.Concat(Choices.Select(c => " [" + c + "]"));
        }
    }

    public class UserDialogs : IUserDialogs
    {
        static readonly List<OpenDialog> _open = new List<OpenDialog>();

        public static IUserDialogs Instance { get; private set; } = new UserDialogs();

        /// <summary>The dialogs on the screen, the newest last.</summary>
        public static IReadOnlyList<OpenDialog> Open
        {
            get { lock (_open) return _open.ToList(); }
        }

        public static void Init(Android.App.Activity activity)
        {
            // The activity is not used, unlike the Android library, which draws its dialogs on it;
            // here a dialog only enters the Open list.
            Instance = new UserDialogs();
        }

        internal static bool Close(OpenDialog dialog)
        {
            lock (_open)
                return _open.Remove(dialog);
        }

        static OpenDialog Show(string kind, string title, string message, IEnumerable<string> choices, Action<string> onAnswer)
        {
            var dialog = new OpenDialog { Kind = kind, Title = title ?? "", Message = message ?? "", Choices = choices.ToList(), OnAnswer = onAnswer };
            lock (_open)
                _open.Add(dialog);
            return dialog;
        }

        public IDisposable Alert(string message, string title = null, string okText = null)
        {
            return Show("alert", title, message, new[] { okText ?? "ok" }, null);
        }

        public Task<bool> ConfirmAsync(string message, string title = null, string okText = null, string cancelText = null, CancellationToken? cancelToken = null)
        {
            return ConfirmAsync(new ConfirmConfig { Title = title, Message = message, OkText = okText ?? "Ok", CancelText = cancelText ?? "Cancel" }, cancelToken);
        }

        public Task<bool> ConfirmAsync(ConfirmConfig config, CancellationToken? cancelToken = null)
        {
            var answered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The cancelToken is ignored, so the task ends only on an answer, whereas the library
            // closes the dialog when the token is cancelled.
            Show("confirm", config.Title, config.Message, new[] { config.OkText, config.CancelText }, c => answered.TrySetResult(c == config.OkText));
            return answered.Task;
        }

        public IDisposable ActionSheet(ActionSheetConfig config)
        {
            return Show("actionsheet", config.Title, "", config.Options.Select(o => o.Text),
                c => config.Options.First(o => o.Text == c).Action?.Invoke());
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true)
        {
            var choices = onCancel == null ? new string[0] : new[] { cancelText ?? "Cancel" };
            // show is ignored and the dialog is listed at once, whereas the library shows nothing
            // until asked when show is false.
            return Show("loading", title, "", choices, c => onCancel?.Invoke());
        }
    }
}
