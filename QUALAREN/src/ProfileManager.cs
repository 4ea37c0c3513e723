/*
 * Keeps the current user's profile and billing state, loading billing data through IDataLoader and
 * reusing the last result for up to four hours. BillingInfoLoad chooses between the cached
 * ProfileInfo and a fresh asynchronous load. Its completion handler builds a ProfileInfo from the
 * response or reports a failed login, then raises the update-completed event. Assigning
 * ProfileInfo stamps the cache time and raises ProfileInfoChanged, which this class handles itself
 * to show an account notification. ProfileInfo, PromotionInfo, BillingInfo and BillingPlanInfo are
 * read-only holders for the loaded values.
 */
using System;
using QUALAREN.DataAccess;
using QUALAREN.DataTypes;
using QUALAREN.Properties;
using QUALAREN.Services;
using GARVELIN;
using ELDERIA;

namespace QUALAREN
{
    class ProfileManager : IProfileService
    {
        /// <summary>
        /// Cache lifetime in hours, used as the hours part of a TimeSpan.
        /// </summary>
        private const int BillingInfoTimeout = 4;
        private const int LoginInvalidCountBeforeReminder = 3;

        /// <summary>
        /// Set before a load starts and cleared in the completion handler. It is volatile so that
        /// readers on other threads see the latest value.
        /// </summary>
        private volatile bool _isBillingInfoUpdating;
        private readonly IDataLoader _dataLoader;
        private readonly IMessageService _messageService;
        /// <summary>
        /// Starts at 1, and LoginFailedReset puts it back to 1.
        /// </summary>
        private byte _loginInvalidCount = 1;
        private readonly CredentialsManager _credentialsManager;
        private readonly ISettingsProvider _settingsProvider;
        /// <summary>
        /// Time of the last ProfileInfo assignment, including assignments of null; it is compared
        /// against BillingInfoTimeout.
        /// </summary>
        private DateTime _timestampBillingInfoLoaded;
        /// <summary>
        /// Forces the next BillingInfoLoad with credentials to fetch even when the cache is fresh;
        /// it is cleared when that fetch starts.
        /// </summary>
        private bool _isBillingInfoUpdateRequested;
        private ProfileInfo _profileInfo;
        private BillingPlanInfo _billingPlanInfo;

        public ProfileManager(IDataLoader dataLoader, IMessageService messageService, CredentialsManager credentialsManager, ISettingsProvider settingsProvider)
        {
            if (dataLoader == null)
            {
                throw new ArgumentNullException("dataLoader");
            }
            if (credentialsManager == null)
            {
                throw new ArgumentNullException("credentialsManager");
            }
            if (settingsProvider == null)
            {
                throw new ArgumentNullException("settingsProvider");
            }

            _dataLoader = dataLoader;
            _messageService = messageService;
            _credentialsManager = credentialsManager;
            _settingsProvider = settingsProvider;

            // Backdating by the full timeout makes the cache count as stale from the start, since
            // the elapsed time is then at least four hours, which is not less than the limit.
            _timestampBillingInfoLoaded = DateTime.Now - new TimeSpan(BillingInfoTimeout, 0, 0);

            // The class listens to its own event so that every change of ProfileInfo refreshes the
            // account notification.
            ProfileInfoChanged += ProfileManager_ProfileInfoChanged;
        }

        #region IProfileService Members

        public bool IsBillingInfoUpdating
        {
            get { return _isBillingInfoUpdating; }
        }

        ProfileInfo IProfileService.ProfileInfo
        {
            get { return ProfileInfo; }
        }

        public ProfileInfo ProfileInfo
        {
            get { return _profileInfo; }
            // Only a different reference counts as a change. Any new assignment, null included,
            // resets the cache timestamp and raises ProfileInfoChanged synchronously.
            private set
            {
                if (_profileInfo != value)
                {
                    _profileInfo = value;
                    _timestampBillingInfoLoaded = DateTime.Now;
                    OnProfileInfoChanged(EventArgs.Empty);
                }
            }
        }

        BillingPlanInfo IProfileService.BillingPlanInfo
        {
            get { return BillingPlanInfo; }
        }

        public BillingPlanInfo BillingPlanInfo
        {
            get { return _billingPlanInfo; }
            set
            {
                if (_billingPlanInfo != value)
                {
                    _billingPlanInfo = value;
                    OnBillingPlanInfoChanged(EventArgs.Empty);
                }
            }
        }

        public bool HasActiveProfile
        {
            // False when no profile is loaded, when it has no billing data, or when its
            // notification type is Dialog.
            get { return ProfileInfo != null && ProfileInfo.IsActive; }
        }

        public event EventHandler BillingPlanInfoChanged;
        private void OnBillingPlanInfoChanged(EventArgs args)
        {
            if (BillingPlanInfoChanged != null)
            {
                BillingPlanInfoChanged(this, args);
            }
        }

        public event EventHandler ProfileInfoUpdateStarted;
        private void OnProfileInfoUpdateStarted(EventArgs args)
        {
            if (ProfileInfoUpdateStarted != null)
            {
                ProfileInfoUpdateStarted(this, args);
            }
        }

        public event EventHandler ProfileInfoUpdateCompleted;
        private void OnProfileInfoUpdateCompleted(EventArgs args)
        {
            if (ProfileInfoUpdateCompleted != null)
            {
                ProfileInfoUpdateCompleted(this, args);
            }
        }

        public event EventHandler ProfileInfoChanged;
        private void OnProfileInfoChanged(EventArgs args)
        {
            if (ProfileInfoChanged != null)
            {
                ProfileInfoChanged(this, args);
            }
        }

        /// <summary>
        /// Clears nothing; it only marks the cache so that the next BillingInfoLoad with
        /// credentials fetches again.
        /// </summary>
        public void BillingInfoReset()
        {
            _isBillingInfoUpdateRequested = true;
        }

        public void BillingInfoLoad()
        {
            BillingInfoLoad(null);
        }

        /// <summary>
        /// A missing user name or password clears ProfileInfo and counts as using the cache.
        /// Otherwise a fetch starts when there is no profile, the user name or encrypted password
        /// differs from the stored one, four hours have passed, or a reset was requested. Example:
        /// loaded at 10:00 and called at 13:00 with the same credentials gives 3 h, under 4 h, so
        /// the cache is used; at 14:30 it refetches.
        /// </summary>
        public void BillingInfoLoad(Action onComplete)
        {
            string username = _credentialsManager.UserName;
            string password = _credentialsManager.EncryptedPassword;
            var minPeriodToPassAfterPreviousLoad = new TimeSpan(BillingInfoTimeout, 0, 0);

            Logger.WriteLine(DebugSink.Group1, "HttpDataLoader.LoadBillingInfo(). minPeriodToPassAfterPreviousLoad = {0}", DateTimeHelper.ToReadableStringFull(minPeriodToPassAfterPreviousLoad));
            var isCacheUsed = true;
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                ProfileInfo = null;
            }
            else if (
                 ProfileInfo == null ||
                 !username.EqualsOrEmpty(ProfileInfo.Username) ||
                 !password.EqualsOrEmpty(ProfileInfo.Password) ||
                 !BillingInfoCacheActivityCheck(minPeriodToPassAfterPreviousLoad) ||
                 _isBillingInfoUpdateRequested)
            {
                // The flags are set and the started event raised before the asynchronous load
                // begins, so listeners see the updating state before any completion.
                isCacheUsed = false;
                _isBillingInfoUpdateRequested = false;
                _isBillingInfoUpdating = true;
                OnProfileInfoUpdateStarted(EventArgs.Empty);

                // The load uses PasswordGet(), while the cache check above compares
                // EncryptedPassword with the stored profile password.
                var loadArgs = new BillingInfoLoadArgs(username, _credentialsManager.PasswordGet());
                TaskHelper.ContinueWith(_dataLoader.BillingInfoLoad(loadArgs, false), (TaskResult<DataTypes.BillingInfo> result) =>
                    {
                        BillingInfoLoadCompleted(result);

                        if (onComplete != null)
                        {
                            onComplete();
                        }
                    });
            }

            // Only the cache path calls onComplete here, and the fetch path calls it from the
            // continuation, so it is not called twice.
            if (isCacheUsed && onComplete != null)
            {
                onComplete();
            }
        }

        public void LoginFailed()
        {
            var loginIncorrect = true;
            _messageService.LoginFailed(loginIncorrect);
        }

        public void LoginFailedReset()
        {
            _loginInvalidCount = 1;
        }

        #endregion // IProfileService Members

        public void ProfileInfoReset()
        {
            ProfileInfo = null;
        }

        /// <summary>
        /// Acts only when a promotion URL is present. After opening it, the cache is marked so that
        /// the next load refetches the account state.
        /// </summary>
        public void PromotionOpen()
        {
            if (ProfileInfo != null && ProfileInfo.PromotionInfo != null && !string.IsNullOrEmpty(ProfileInfo.PromotionInfo.PromotionUrl))
            {
                ServiceLocator.EnvironmentManager.OpenLink(ProfileInfo.PromotionInfo.PromotionUrl);
                BillingInfoReset();
            }
        }

        /// <summary>
        /// True when less time than the given period has passed since _timestampBillingInfoLoaded,
        /// which means the cached data may be reused. Exactly the period or more returns false.
        /// </summary>
        private bool BillingInfoCacheActivityCheck(TimeSpan minPeriodToPassAfterPreviousLoad)
        {
            var periodPassedAfterLastLoad = DateTime.Now - _timestampBillingInfoLoaded;
            Logger.WriteLine(DebugSink.Group1, "periodPassedAfterLastLoad = {0}", DateTimeHelper.ToReadableStringFull(periodPassedAfterLastLoad));
            bool isActivityFound = false;
            if (periodPassedAfterLastLoad < minPeriodToPassAfterPreviousLoad)
            {
                Logger.WriteLine(DebugSink.Group1, "HttpDataLoader.LoadBillingInfo(): BillingInfo fetched {0} ago " +
                                     "which is less than {1}. Using cached BillingInfo:",
                                     DateTimeHelper.ToReadableStringFull(periodPassedAfterLastLoad),
                                     DateTimeHelper.ToReadableStringFull(minPeriodToPassAfterPreviousLoad));

                isActivityFound = true;
            }
            return isActivityFound;
        }

        /// <summary>
        /// A failed task leaves the current ProfileInfo in place. On success, an Error of "Login
        /// Invalid" reports a failed login and sets ProfileInfo to null. Any other result builds a
        /// new ProfileInfo and restarts the invalid-login count, and for a Dialog notification it
        /// also marks the cache for refetch. In every case the updating flag is cleared and the
        /// completed event is raised last.
        /// </summary>
        private void BillingInfoLoadCompleted(TaskResult<DataTypes.BillingInfo> taskResult)
        {
            if (taskResult.IsSuccess)
            {
                ProfileInfo profileInfo = null;

                PrintFields(taskResult.Result);

                if (taskResult.Result.Error != "Login Invalid")
                {
                    profileInfo = ProfileInfoCreate(taskResult.Result);
                    LoginFailedReset();
                    if (profileInfo.BillingInfo.NotificationType == BillingNotificationType.Dialog)
                    {
                        BillingInfoReset();
                    }
                }
                else
                {
                    LoginFailed();
                }

                // This assignment raises ProfileInfoChanged, so a notification may be shown before
                // the completed event fires.
                ProfileInfo = profileInfo;
            }

            _isBillingInfoUpdating = false;
            OnProfileInfoUpdateCompleted(EventArgs.Empty);
        }

        /// <summary>
        /// The stored password comes from the settings provider, not from the response. A promotion
        /// is attached only when both the image and target URLs are non-empty. ProfileInfo's
        /// constructor throws if the user name or that password is null.
        /// </summary>
        private ProfileInfo ProfileInfoCreate(DataTypes.BillingInfo data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("billingInfo");
            }

            PromotionInfo promotionInfo = null;
            if (!string.IsNullOrEmpty(data.ImageUrl) && !string.IsNullOrEmpty(data.TargetUrl))
            {
                promotionInfo = new PromotionInfo(data.ImageUrl, data.TargetUrl);
            }

            return new ProfileInfo(data.UserName, _settingsProvider.Password, new BillingInfo(data.Period, data.ExpiresOn, data.Expiry, data.NotificationType, data.Text), promotionInfo);
        }

        private void PrintFields(DataTypes.BillingInfo billingInfo)
        {
            Logger.WriteLine(DebugSink.Group1, string.Empty);
            Logger.WriteLine(DebugSink.Group1, "********** BillingInfo fields: **********");
            Logger.WriteLine(DebugSink.Group1, "username = " + billingInfo.UserName);
            Logger.WriteLine(DebugSink.Group1, "userid = " + billingInfo.UserId);
            Logger.WriteLine(DebugSink.Group1, "email = " + billingInfo.Email);
            Logger.WriteLine(DebugSink.Group1, "period = " + billingInfo.Period);
            Logger.WriteLine(DebugSink.Group1, "expiry = " + billingInfo.Expiry);
            Logger.WriteLine(DebugSink.Group1, "expires_on = " + billingInfo.ExpiresOn);
            Logger.WriteLine(DebugSink.Group1, "********** ~BillingInfo fields **********");
            Logger.WriteLine(DebugSink.Group1, string.Empty);
        }

        /// <summary>
        /// Starting from 1, the first two calls return false and raise the count to 3. Every later
        /// call returns true without incrementing until LoginFailedReset.
        /// </summary>
        private bool PasswordReminderVisibilityCheck()
        {
            var showPasswordReminder = false;
            if (_loginInvalidCount == LoginInvalidCountBeforeReminder)
            {
                showPasswordReminder = true;
            }
            else
            {
                _loginInvalidCount++;
            }
            return showPasswordReminder;
        }

        /// <summary>
        /// Exceptions from the notification go to ExceptionManager so that they do not escape the
        /// ProfileInfo setter. Inside BillingInfoLoadCompleted, an escaping exception would skip
        /// clearing the updating flag and raising the completed event.
        /// </summary>
        private void ProfileManager_ProfileInfoChanged(object sender, EventArgs e)
        {
            try
            {
                NotificationRefresh();
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        /// <summary>
        /// Shows nothing for type None. DialogOptional is shown only when the AccountMessageShow
        /// setting is on, and every other type is always shown. A profile with promotion data gets
        /// the account notification view; otherwise a plain OK message shows the notification text.
        /// </summary>
        private void NotificationRefresh()
        {
            if (ProfileInfo != null && ProfileInfo.BillingInfo != null && ProfileInfo.BillingInfo.NotificationType != BillingNotificationType.None)
            {
                var notificationType = ProfileInfo.BillingInfo.NotificationType;
                if (notificationType != BillingNotificationType.DialogOptional || _settingsProvider.AccountMessageShow)
                {
                    if (ProfileInfo.PromotionInfo != null) // Promosion of the week special cases
                    {
                        ServiceLocator.MessageService.AccountNotificationShow(ProfileInfo);
                    }
                    else // usual special offer
                    {
                        ServiceLocator.MessageService.MessageShow(ProfileInfo.BillingInfo.NotificationText, Resources.AccountInformation, MessageBoxButtons.OK);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Read-only snapshot of a loaded account. The user name and password must not be null, but
    /// billing and promotion data may be.
    /// </summary>
    public class ProfileInfo
    {
        private readonly string _username;
        private readonly string _password;
        private readonly BillingInfo _billingInfo;
        private readonly PromotionInfo _promotionInfo;

        public ProfileInfo(string username, string password, BillingInfo billingInfo, PromotionInfo promotionInfo)
        {
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }

            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            _username = username;
            _password = password;
            _billingInfo = billingInfo;
            _promotionInfo = promotionInfo;
        }

        public string Username
        {
            get { return _username; }
        }

        public string Password
        {
            get { return _password; }
        }

        public BillingInfo BillingInfo
        {
            get { return _billingInfo; }
        }

        public PromotionInfo PromotionInfo
        {
            get { return _promotionInfo; }
        }

        public bool IsActive
        {
            get { return BillingInfo != null && BillingInfo.IsActive; }
        }
    }

    /// <summary>
    /// Both URLs must be non-null; ProfileManager builds one only when both are also non-empty.
    /// </summary>
    public class PromotionInfo
    {
        private readonly string _imageUrl;
        private readonly string _promotionUrl;

        public PromotionInfo(string imageUrl, string promotionUrl)
        {
            if (imageUrl == null)
            {
                throw new ArgumentNullException("imageUrl");
            }

            if (promotionUrl == null)
            {
                throw new ArgumentNullException("promotionUrl");
            }

            _imageUrl = imageUrl;
            _promotionUrl = promotionUrl;
        }

        public string ImageUrl
        {
            get { return _imageUrl; }
        }

        public string PromotionUrl
        {
            get { return _promotionUrl; }
        }
    }

    /// <summary>
    /// Values copied from the billing response without validation, so any of the strings may be
    /// null.
    /// </summary>
    public class BillingInfo
    {
        private readonly string _period;
        private readonly DateTime? _expiresOn;
        private readonly string _expiry;
        private readonly BillingNotificationType _notificationType;
        private readonly string _notificationText;

        public BillingInfo(string period, DateTime? expiresOn, string expiry, BillingNotificationType notificationType, string notificationText)
        {
            _period = period;
            _expiresOn = expiresOn;
            _expiry = expiry;
            _notificationType = notificationType;
            _notificationText = notificationText;
        }

        public string Period
        {
            get { return _period; }
        }

        public DateTime? ExpiresOn
        {
            get { return _expiresOn; }
        }

        public string Expiry
        {
            get { return _expiry; }
        }

        public BillingNotificationType NotificationType
        {
            get { return _notificationType; }
        }

        public string NotificationText
        {
            get { return _notificationText; }
        }

        /// <summary>
        /// Only the Dialog notification type marks the account inactive; every other type, None and
        /// DialogOptional included, counts as active.
        /// </summary>
        public bool IsActive
        {
            get { return NotificationType != BillingNotificationType.Dialog; }
        }
    }

    /// <summary>
    /// Three price strings kept as given, none of which may be null.
    /// </summary>
    public class BillingPlanInfo
    {
        private readonly string _pricePerMonth;
        private readonly string _pricePer6Months;
        private readonly string _pricePerYear;

        public BillingPlanInfo(string pricePerMonth, string pricePer6Months, string pricePerYear)
        {
            if (pricePerMonth == null)
            {
                throw new ArgumentNullException("pricePerMonth");
            }
            if (pricePer6Months == null)
            {
                throw new ArgumentNullException("pricePer6Months");
            }
            if (pricePerYear == null)
            {
                throw new ArgumentNullException("pricePerYear");
            }

            _pricePerMonth = pricePerMonth;
            _pricePer6Months = pricePer6Months;
            _pricePerYear = pricePerYear;
        }

        public string PricePerMonth
        {
            get { return _pricePerMonth; }
        }

        public string PricePer6Months
        {
            get { return _pricePer6Months; }
        }

        public string PricePerYear
        {
            get { return _pricePerYear; }
        }
    }
}
