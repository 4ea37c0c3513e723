/*
 * Builds a read-only billing record from text lines of the form TOKEN:value and copies each
 * recognised token's value into one field behind a getter. Only the constructor writes state.
 * Unknown tokens and lines without a colon are skipped, and two values are converted on the way
 * in, one to a date and one to a notification type.
 */
using System;
namespace QUALAREN.DataTypes {
    public class BillingInfo {
        private readonly string _userName;

        private readonly string _userId;

        private readonly string _email;

        private readonly string _period;

        private readonly string _expiry;

        private readonly DateTime? _expiresOn;

        private readonly string _text;

        private readonly string _imageUrl;

        private readonly string _targetUrl;

        private readonly string _error;

        private BillingNotificationType _notificationType;

        /// <summary>
        /// Lines are read in order, so when a token repeats the last line wins. Tokens are matched
        /// case-sensitively, so USERNAME matches but Username does not.
        /// </summary>
        public BillingInfo(String[] lines)
        {
            if (lines == null) throw new ArgumentNullException("lines");
            // An empty array is rejected, but an array with no known token still yields a record
            // with every field unset.
            if (lines.Length == 0) throw new InvalidOperationException();

            for (var index = 0; index < lines.Length; index++)
            {
                // Only the ends of the line are trimmed, so a space right after the colon stays in
                // the value.
                var line = lines[index].Trim();

                int tokenIndex;

                if ((tokenIndex = line.IndexOf(':')) != -1)
                {
                    // The line is split at the first colon, and the post-increment moves
                    // tokenIndex past it. For BILLING_CYCLE:monthly the colon is at 13, the token
                    // is the first 13 characters and the value starts at 14, giving monthly.
                    // ERROR:a:b keeps its later colon, giving a:b.
                    var token = line.Substring(0, tokenIndex++);
                    var data = line.Substring(tokenIndex, line.Length - tokenIndex);

                    switch (token)
                    {
                        case "USERNAME":
                            _userName = data;
                            break;

                        case "USERID":
                            _userId = data;
                            break;

                        case "EMAIL":
                            _email = data;
                            break;

                        case "BILLING_CYCLE":
                            _period = data;
                            break;

                        case "TIME_UNTIL":
                            _expiry = data;
                            break;

                        case "NEXT_BILL":
                            // DateTime.Parse reads the value with current culture settings and
                            // throws on text it cannot parse, which aborts the whole construction.
                            _expiresOn = DateTime.Parse(data);
                            break;

                        case "BILL_text":
                            _text = data;
                            break;

                        case "BILL_image":
                            _imageUrl = data;
                            break;

                        case "BILL_target":
                            _targetUrl = data;
                            break;

                        case "BILL_popup":
                            // Left at the enum's default value when no BILL_popup line appears.
                            _notificationType = BillingNotificationTypeConvert(data);
                            break;

                        case "ERROR":
                            _error = data;
                            break;
                    }
                }
            }
        }

        public String UserName
        {
            get { return _userName; }
        }

        public String UserId
        {
            get { return _userId; }
        }

        public String Email
        {
            get { return _email; }
        }

        public String Period
        {
            get { return _period; }
        }

        public String Expiry
        {
            get { return _expiry; }
        }

        public DateTime? ExpiresOn
        {
            get { return _expiresOn; }
        }

        public String Text
        {
            get { return _text; }
        }

        public String ImageUrl
        {
            get { return _imageUrl; }
        }

        public String TargetUrl
        {
            get { return _targetUrl; }
        }

        public String Error
        {
            get { return _error; }
        }

        public BillingNotificationType NotificationType
        {
            get { return _notificationType; }
        }

        /// <summary>
        /// Maps only the exact strings 0, 1 and 2. Any other text, including one with spaces around
        /// it, throws NotImplementedException out of the constructor.
        /// </summary>
        private static BillingNotificationType BillingNotificationTypeConvert(String value)
        {
            switch (value)
            {
                case "0":
                    return BillingNotificationType.None;

                case "1":
                    return BillingNotificationType.DialogOptional;

                case "2":
                    return BillingNotificationType.Dialog;

                default:
                    throw new NotImplementedException();
            }
        }
    }
}
