/*
 * Contract for showing messages. Plain boxes return DialogResult and timed boxes a
 * MessageBoxExResult, while the load-balancing and update prompts have their own result types.
 * Login-failure, account and notification calls return nothing. MessageShow overloads grow from
 * message only up to message, title, buttons and icon.
 */
using System.Diagnostics.CodeAnalysis;
using GARVELIN;

namespace QUALAREN
{
    public interface IMessageService
    {
        #region Message workflows

        void LoginFailed(bool showPasswordReminder);

        DialogResult MessageShow(string message);

        void AccountNotificationShow(ProfileInfo profileInfo);

        DialogResult MessageShow(string message, string title);

        DialogResult MessageShow(string message, string title, MessageBoxButtons button);

        DialogResult MessageShow(string message, string title, MessageBoxButtons button, MessageBoxIcon icon);

        /// <summary>
        /// Has the same parameter list as the four-argument MessageShow. C# can't overload on
        /// return or intent alone, so this variant needs its own name.
        /// </summary>
        DialogResult MessageShowModal(string message, string title, MessageBoxButtons buttons, MessageBoxIcon icon);

        void NotificationShow(string title, string message);

        void NotificationRemoveAll();

        LoadBalanceAskResult LoadBalanceAsk(LoadBalanceAskArgs args);

        MessageBoxExResult MessageWithTimerShow(string message, string title);

        MessageBoxExResult MessageWithTimerShow(string message, string title, MessageBoxButtons button);

        UpdateNotificationResult UpdateNotificationShow(string versionAvailable, string urlChangeLog, string urlDownload, int suppressionDayCount, bool willBeClosedAfterConfirm);

        #endregion
    }
}
