/*
 * Shows the VPN client's messages through AppKit: NSAlert sheets, app-modal alerts and user
 * notifications. The login-failure and update prompts add accessory views, and the load-balance
 * question counts down and answers Yes by itself. The load-balance alert and the view controllers
 * are created on first use and then reused, so their state carries over between calls. The generic
 * message methods turn the clicked button back into a DialogResult by parsing the button's title
 * as an enum name.
 */
using System;
using System.Linq;
using QUALAREN;
using GARVELIN;
using QUALAREN.Exceptions;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik;
using Nornevik.IXRIRA.ProVpn;
using Nornevik.IXRIRA.ProVpn.UI;
using Nornevik.IXRIRA.ProVpn.UI.Properties;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class MessageService : QUALAREN.IMessageService
    {
        #region Fields

        /// <summary>
        /// Counts timer ticks for the current load-balance question; it is reset to 0 at the start
        /// of each LoadBalanceAsk call.
        /// </summary>
        private int _secondsElapsed;
        /// <summary>
        /// Kept so the timer callback can rebuild the informative text with the threshold and
        /// server title.
        /// </summary>
        private LoadBalanceAskArgs _loadBalanceAskArgs;
        /// <summary>
        /// Built once and reused, including its suppression checkbox, whose state is not reset
        /// between calls.
        /// </summary>
        private NSAlert _loadBalanceAskAlert;

        private LoginNotificationWindowController _loginNotificationWindowController;
        private ViewLoginReminderController _viewLoginReminderController;
        private ViewUpdateNotificationAccessoryController _viewUpdateNotificationAccessoryController;

        #endregion


        #region Implementation of IMessageService

        LoadBalanceAskResult QUALAREN.IMessageService.LoadBalanceAsk(LoadBalanceAskArgs args)
        {
            if (args == null) throw new ArgumentNullException("loadBalanceAskArgs");

            _loadBalanceAskArgs = args;
            if (_loadBalanceAskAlert == null)
            {
                _loadBalanceAskAlert = new NSAlert();
                _loadBalanceAskAlert.AlertStyle = NSAlertStyle.Informational;
                _loadBalanceAskAlert.MessageText = Resources.LoadBalanceMessageTitle;

                #region Suppression
                _loadBalanceAskAlert.ShowsSuppressionButton = true;
                _loadBalanceAskAlert.SuppressionButton.Title = Resources.LoadBalanceMessageAdditionalOption;
                #endregion

                _loadBalanceAskAlert.ButtonsAdd(MessageBoxButtons.YesNo);
            }

            // Calling the handler once before showing fills in the text, so the sheet opens with
            // the full countdown and the counter at 1.
            _secondsElapsed = 0;
            LoadBalanceAskTimerHandle();
            // The handler is passed as the timer callback, and the returned button code is
            // compared below.
            int modalResult = _loadBalanceAskAlert.RunSheetModalWithTimer(LoadBalanceAskTimerHandle);

            // The first flag is true when the second button was pressed; the second flag is the
            // suppression checkbox state.
            return new LoadBalanceAskResult(modalResult == (int) NSAlertButtonReturn.Second, _loadBalanceAskAlert.SuppressionButton.State.ToBoolean());
        }

        /// <summary>
        /// Each tick shows the remaining time and increments the counter until it reaches
        /// AutoCloseInterval, then clicks Yes. With an interval of 3: the first call shows 3, ticks
        /// show 2 and 1, and the next tick clicks Yes.
        /// </summary>
        private void LoadBalanceAskTimerHandle()
        {
            try
            {
                #region Time out. Click the Yes button explicitly.

                if (_secondsElapsed >= Constants.DialogBox.AutoCloseInterval)
                {
                    // First throws if no button is titled Resources.Yes; the catch below handles
                    // that.
                    NSButton clickedButton = _loadBalanceAskAlert.Buttons.First(item => item.Title == Resources.Yes);
                    clickedButton.PerformClick(_loadBalanceAskAlert.Window);
                }

                #endregion

                else
                {
                    _loadBalanceAskAlert.InformativeText = String.Format(Resources.LoadBalanceMessageContent,
                        Formatter.PercentageToString(_loadBalanceAskArgs.Threshold), 
                        _loadBalanceAskArgs.ServerTitle,
                        Formatter.SecondsToString(Constants.DialogBox.AutoCloseInterval - _secondsElapsed));

                    _secondsElapsed++;
                }
            }
            catch (Exception exception)
            {
                // Passed with extended handling, so an unexpected error here shows the error
                // report and quits the app.
                ServiceLocator.ExceptionManager.Handle(exception);
            }
        }

        /// <summary>
        /// Shown with an empty title and a single OK button.
        /// </summary>
        DialogResult IMessageService.MessageShow(string message)
        {
            return MessageShow(message, string.Empty);
        }

        public DialogResult MessageShow(string message, string title)
        {
            return MessageShow(message, title, MessageBoxButtons.OK);
        }

        public DialogResult MessageShow(string message, string title, MessageBoxButtons button)
        {
            return MessageShow(message, title, button, MessageBoxIcon.Information);
        }

        public DialogResult MessageShow(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            NSAlert alert = new NSAlert();
            alert.AlertStyle = NSAlertStyle.Warning;
            alert.InformativeText = message;
            alert.MessageText = title;
            alert.ButtonsAdd(buttons);

            int buttonReturn = alert.RunSheetModal(CocoaHelper.MainWindow);
            // Cocoa's first-button return code is 1000, so subtracting it gives a zero-based
            // index; for example, 1001 selects Buttons[1].
            string buttonTitle = alert.Buttons[buttonReturn- (int)NSAlertButtonReturn.First].Title;
            // The button titles must match DialogResult member names, such as OK or Yes; otherwise
            // Enum.Parse throws ArgumentException.
            DialogResult result = (DialogResult)Enum.Parse(typeof(DialogResult), buttonTitle);

            return result;
        }

        public DialogResult MessageShowModal(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            NSAlert alert = new NSAlert();
            alert.MessageText = title;
            alert.InformativeText = message;
            alert.AlertStyle = MessageBoxIconToNSAlertStyle(icon);
            alert.ButtonsAdd(buttons);

            // RunModal blocks the app until a button is pressed, unlike the sheet used by
            // MessageShow.
            int buttonReturn = alert.RunModal();
            // The first button return is the base for the button index.
            string buttonTitle = alert.Buttons[buttonReturn - (int)NSAlertButtonReturn.First].Title;
            DialogResult result = (DialogResult)Enum.Parse(typeof(DialogResult), buttonTitle);

            return result;
        }

        /// <summary>
        /// Error and Stop map to Critical, Question and Information to Informational, Warning and
        /// Exclamation to Warning, and any other value to Informational.
        /// </summary>
        private NSAlertStyle MessageBoxIconToNSAlertStyle(MessageBoxIcon icon)
        {
            NSAlertStyle alertStyle;

            switch (icon)
            {
                case MessageBoxIcon.Error:
                case MessageBoxIcon.Stop:
                    alertStyle = NSAlertStyle.Critical;
                    break;

                case MessageBoxIcon.Question:
                case MessageBoxIcon.Information:
                    alertStyle = NSAlertStyle.Informational;
                    break;

                case MessageBoxIcon.Warning:
                case MessageBoxIcon.Exclamation:
                    alertStyle = NSAlertStyle.Warning;
                    break;

                default:
                    alertStyle = NSAlertStyle.Informational;
                    break;
            }

            return alertStyle;
        }

        public void LoginFailed(bool showPasswordReminder)
        {
            // The reminder view controller is created once and its view is reused as the accessory
            // of each new alert.
            if (_viewLoginReminderController == null)
            {
                _viewLoginReminderController = new ViewLoginReminderController();
            }

            NSAlert alert = new NSAlert();
            alert.MessageText = Resources.LoginFailedTitle;
            alert.InformativeText = Resources.LoginFailedMessage;
            alert.AlertStyle = NSAlertStyle.Informational;

            alert.ButtonsAdd(MessageBoxButtons.OK);

            alert.AccessoryView = _viewLoginReminderController.View;

            // The sheet is only started; no result is read back from it.
            alert.BeginSheet(CocoaHelper.MainWindow);
        }


        public void NotificationRemoveAll()
        {
            NSUserNotificationCenter center = NSUserNotificationCenter.DefaultUserNotificationCenter;
            // The default notification center may be null, in which case nothing is removed.
            if (center != null)
                center.RemoveAllDeliveredNotifications();
        }

        public void NotificationShow(string title, string message)
        {
            NSUserNotificationCenter center = NSUserNotificationCenter.DefaultUserNotificationCenter;
            if (center != null)
            {
                // Returning true makes the notification appear even while the app is frontmost.
                center.ShouldPresentNotification = (notificationCenter, notification) => true;
                center.DeliverNotification(new NSUserNotification { Title = title, InformativeText = message });
            }
        }

        public MessageBoxExResult MessageWithTimerShow(string message, string title)
        {
            return MessageWithTimerShow(message, title, MessageBoxButtons.OK);
        }

        /// <summary>
        /// Shows MessageShow's sheet and wraps its result with the flag set to true.
        /// </summary>
        public MessageBoxExResult MessageWithTimerShow(string message, string title, MessageBoxButtons buttons)
        {
            DialogResult dialogResult = MessageShow(message, title, buttons);
            return new MessageBoxExResult(dialogResult, true);
        }

        void QUALAREN.IMessageService.AccountNotificationShow(ProfileInfo profileInfo)
        {
            if (_loginNotificationWindowController == null)
            {
                _loginNotificationWindowController = new LoginNotificationWindowController();
            }

            // The reused controller is reinitialized with the given profile on every call before
            // its window is shown.
            _loginNotificationWindowController.Initialize(profileInfo);

            CocoaHelper.DialogShowAsync(_loginNotificationWindowController.Window);
        }

        UpdateNotificationResult QUALAREN.IMessageService.UpdateNotificationShow(string versionAvailable, string urlChangeLog, string urlDownload, int suppressionDayCount, bool willBeClosedAfterConfirm)
        {
            if (urlDownload == null) throw new ArgumentNullException("urlDownload");
            if (urlChangeLog == null) throw new ArgumentNullException("urlChangeLog");
            if (versionAvailable == null) throw new ArgumentNullException("versionAvailable");
            // The count must be at least 1 because it is shown in the suppression checkbox title.
            if (suppressionDayCount <= 0) throw new ArgumentException("Suppression days count should be a positive number.", "suppressionDayCount");

            NSAlert alert = new NSAlert();
            alert.MessageText = Resources.UpdateNotificationTitle;
            alert.InformativeText = Resources.UpdateNotificationMessage;
            if (willBeClosedAfterConfirm)
                alert.InformativeText += Resources.UpdateNotificationAppExitWarning;

            alert.ShowsSuppressionButton = true;
            alert.SuppressionButton.Title = String.Format(Resources.UpdateNotificationSuppression, suppressionDayCount);

            if (_viewUpdateNotificationAccessoryController == null)
            {
                _viewUpdateNotificationAccessoryController = new ViewUpdateNotificationAccessoryController();
            }
            alert.AccessoryView = _viewUpdateNotificationAccessoryController.View;
            // The accessory view is attached first, then given the changelog URL.
            _viewUpdateNotificationAccessoryController.Initialize(urlChangeLog);

            // Buttons are added in this order, so Download Now is the second button and No Thanks
            // the first.
            alert.AddButton(Resources.NoThanks);
            alert.AddButton(Resources.DownloadNow);
            foreach (var button in alert.Buttons)
                button.KeyEquivalentRemove();

            int modalResult = alert.RunSheetModal();

            // The first flag is true only when Download Now was pressed; the second flag is the
            // suppression checkbox state.
            return new UpdateNotificationResult(modalResult == (int)NSAlertButtonReturn.Second, alert.SuppressionButton.State.ToBoolean());
        }

        #endregion
    }
}
