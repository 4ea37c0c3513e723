/*
 * Shows a Yes/No message dialog that answers No by itself once the auto-close interval has passed.
 * Its body text is rebuilt each time the elapsed time changes. The caller supplies a
 * MessageWithTimerArgs with the title, a content callback and a checkbox label, then reads
 * DialogResult and AdditionalOptionChecked after the dialog closes. The timer comes from the
 * WindowControllerWithTimer base: Initialize starts it, and InputProcess stops it before recording
 * the outcome, whether that comes from a button or the timeout. MessageWithTimerState is the small
 * immutable value handed to the content callback on each update.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Nornevik.IXRIRA.ProVpn.UI.SpecificControllers;
using QUALAREN;
using GARVELIN;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("MessageWithTimerWindowController")]
    public class MessageWithTimerWindowController : WindowControllerWithTimer
    {
        private MessageWithTimerArgs _args;

        public MessageWithTimerWindowController(IntPtr handle) : base(handle)
        {
        }
        [Export("initWithCoder:")]
        public MessageWithTimerWindowController(NSCoder coder) : base(coder)
        {
        }
        public MessageWithTimerWindowController()
            : base("MessageWithTimerWindow")
        {
            // Subscribed once in the constructor, so each elapsed-time change reaches the handler
            // below for the controller's whole life.
            TimeElapsedChanged += WindowControllerWithTimer_TimeElapsedChanged;
        }

        /// <summary>
        /// The button chosen, or No when the dialog closed by itself.
        /// </summary>
        public DialogResult DialogResult { get; private set; }

        /// <summary>
        /// The additional option's checkbox as it was when the dialog closed.
        /// </summary>
        public bool AdditionalOptionChecked { get; private set; }

        // Use the outlet to get the current form's window
        public new MessageWithTimerWindow Window
        {
            get { return (MessageWithTimerWindow)base.Window; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            Initialize();
        }

        public void Initialize(MessageWithTimerArgs args)
        {
            if (args == null)
            {
                throw new ArgumentNullException("args");
            }

            _args = args;

            // If the window is not loaded yet, AwakeFromNib performs the setup later using the
            // args stored here.
            if (IsWindowLoaded)
            {
                Initialize();
            }
        }

        private void Initialize()
        {
            // The heights are read before the new text is set and the fields resized, so the
            // difference shows how much each field grew or shrank.
            var titleHeight = Title.Frame.Height;
            var contentHeight = Content.Frame.Height;
            Title.StringValue = _args.Title;
            // The content is first produced for zero seconds, so the callback decides the opening
            // wording.
            ContentUpdate(0);
            AdditionalOption.Title = _args.AddtitionalOprionTitle;

            Title.SizeToFit();
            Content.SizeToFit();

            // Example: if the title grows from 17 to 34 and the content from 40 to 60, the window
            // grows by 37 and keeps its origin and width.
            Window.SetFrame(new RectangleF(Window.Frame.X, Window.Frame.Y, Window.Frame.Width, Window.Frame.Height + Title.Frame.Height - titleHeight + Content.Frame.Height - contentHeight), true);
            TimerStart();
        }

        private void ContentUpdate(int secondsElapsed)
        {
            var state = new MessageWithTimerState(secondsElapsed);
            Content.StringValue = _args.ContentGetter(state);
        }

        /// <summary>
        /// Single exit for both buttons and the timeout. The timer is stopped first so no later
        /// tick can close the dialog again. The result and checkbox are captured before the window
        /// closes.
        /// </summary>
        private void InputProcess(DialogResult dialogResult)
        {
            TimerStop();
            DialogResult = dialogResult;
            AdditionalOptionChecked = AdditionalOption.State.ToBoolean();
            CocoaHelper.DialogClose(Window);
        }

        void WindowControllerWithTimer_TimeElapsedChanged(object sender, TimeElapsedChangedEventArgs e)
        {
            try
            {
                // At or past the interval the dialog answers No; before that, the content callback
                // is asked again with the seconds elapsed.
                if (e.TimeElapsed.Seconds >= Constants.DialogBox.AutoCloseInterval)
                {
                    InputProcess(DialogResult.No);
                }
                else
                {
                    ContentUpdate(e.TimeElapsed.Seconds);
                }
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("Yes_Activated:")]
        private void Yes_Activated(NSButton sender)
        {
            try
            {
                InputProcess(DialogResult.Yes);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Action("No_Activated:")]
        private void No_Activated(NSButton sender)
        {
            try
            {
                InputProcess(DialogResult.No);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        [Outlet]
        private NSButton AdditionalOption { get; set; }

        [Outlet]
        private NSTextField Content { get; set; }

        [Outlet]
        private NSTextField Title { get; set; }

        private void ReleaseDesignerOutlets()
        {
            if (Title != null)
            {
                Title.Dispose();
                Title = null;
            }

            if (Content != null)
            {
                Content.Dispose();
                Content = null;
            }

            if (AdditionalOption != null)
            {
                AdditionalOption.Dispose();
                AdditionalOption = null;
            }
        }
    }

    /// <summary>
    /// Immutable input for MessageWithTimerWindowController; the constructor rejects a null title,
    /// content callback or checkbox label, while empty strings pass.
    /// </summary>
    public class MessageWithTimerArgs
    {
        private readonly string _title;
        /// <summary>
        /// Called with the elapsed seconds on every update; it must return the full body text each
        /// time.
        /// </summary>
        private readonly Func<MessageWithTimerState, string> _contentGetter;
        private readonly string _addtitionalOprionTitle;

        public MessageWithTimerArgs(string title, Func<MessageWithTimerState, string> contentGetter, string adtitionalOprionTitle)
        {
            if (title == null)
            {
                throw new ArgumentNullException("title");
            }

            if (contentGetter == null)
            {
                throw new ArgumentNullException("contentGetter");
            }

            if (adtitionalOprionTitle == null)
            {
                throw new ArgumentNullException("adtitionalOprionTitle");
            }

            _title = title;
            _contentGetter = contentGetter;
            _addtitionalOprionTitle = adtitionalOprionTitle;
        }

        public string Title
        {
            get { return _title; }
        }

        public Func<MessageWithTimerState, string> ContentGetter
        {
            get { return _contentGetter; }
        }

        public string AddtitionalOprionTitle
        {
            get { return _addtitionalOprionTitle; }
        }
    }

    /// <summary>
    /// Carries the whole seconds elapsed since the dialog's timer started, zero for the first text.
    /// </summary>
    public class MessageWithTimerState
    {
        private readonly int _secondsElapsed;

        public MessageWithTimerState(int secondsElapsed)
        {
            _secondsElapsed = secondsElapsed;
        }

        public int SecondsElapsed
        {
            get { return _secondsElapsed; }
        }
    }
}
