/*
 * Plain data types passed to and returned from dialogs. MessageOptions is a mutable bag of text
 * and timeout settings for a message dialog. The other classes are immutable: values are fixed in
 * the constructor and exposed through get-only properties. They carry a timed question's answer,
 * the inputs for a load-balancing prompt, and the user's choices from load-balancing and update
 * prompts.
 */
using System;

namespace QUALAREN
{
    /// <summary>
    /// All properties default to zero or null, and nothing here checks them, so callers set only
    /// the ones a dialog uses.
    /// </summary>
    public class MessageOptions
    {
        public MessageOptions()
        {

        }
        /// <summary>
        /// A number with no unit given here. The code that shows the dialog decides what it means.
        /// </summary>
        public int CloseTimeout { get; set; }

        public string CountDownText { get; set; }

        public string Header { get; set; }

        public string CommandContinueText { get; set; }

        public string CommandCancelText { get; set; }

        public string DontRemindText { get; set; }

        public string Text { get; set; }

    }

    /// <summary>
    /// Pairs the dialog's answer with the state of the dialog's extra option, for example a
    /// checkbox.
    /// </summary>
    public class AskWithTimerResult
    {
        private readonly GARVELIN.DialogResult _answer;
        private readonly bool _additionalOptionValue;

        public AskWithTimerResult(GARVELIN.DialogResult answer, bool additionalOptionValue)
        {
            _answer = answer;
            _additionalOptionValue = additionalOptionValue;
        }

        public GARVELIN.DialogResult Answer
        {
            get
            {
                return _answer;
            }
        }

        public bool AdditionalOptionValue
        {
            get
            {
                return _additionalOptionValue;
            }
        }
    }

    /// <summary>
    /// Inputs for a load-balancing prompt: a threshold value and the title of the server concerned.
    /// </summary>
    public class LoadBalanceAskArgs
    {
        private readonly int _threshold;
        private readonly String _serverTitle;

        public LoadBalanceAskArgs(int threshold, String serverTitle)
        {
            // Only the title is checked. The threshold is stored as given, with no range check.
            if (serverTitle == null)
            {
                throw new ArgumentNullException("serverTitle");
            }
            _threshold = threshold;
            _serverTitle = serverTitle;
        }

        public int Threshold
        {
            get
            {
                return _threshold;
            }
        }


        public String ServerTitle
        {
            get
            {
                return _serverTitle;
            }
        }
    }

    /// <summary>
    /// Records whether to load-balance now and whether to do so automatically next time without
    /// asking.
    /// </summary>
    public class LoadBalanceAskResult
    {
        private readonly bool _applyLoadBalance;
        private readonly bool _autoLoadBalanceNextTime;

        public LoadBalanceAskResult(bool applyLoadBalance, bool autoLoadBalanceNextTime)
        {
            _applyLoadBalance = applyLoadBalance;
            _autoLoadBalanceNextTime = autoLoadBalanceNextTime;
        }

        public bool ApplyLoadBalance
        {
            get
            {
                return _applyLoadBalance;
            }
        }

        public bool AutoLoadBalanceNextTime
        {
            get
            {
                return _autoLoadBalanceNextTime;
            }
        }
    }

    /// <summary>
    /// Records whether to apply an update and whether further update notifications were turned off.
    /// </summary>
    public class UpdateNotificationResult
    {
        private readonly bool _applyUpdate;
        private readonly bool _isUpdateNotificationSuppressed;

        public UpdateNotificationResult(bool applyUpdate, bool isUpdateNotificationSuppressed)
        {
            _applyUpdate = applyUpdate;
            _isUpdateNotificationSuppressed = isUpdateNotificationSuppressed;
        }

        public bool ApplyUpdate
        {
            get
            {
                return _applyUpdate;
            }
        }

        public bool IsUpdateNotificationSuppressed
        {
            get
            {
                return _isUpdateNotificationSuppressed;
            }
        }
    }
}
