/*
 * Shows a login notification with a billing message and a clickable promotion banner taken from a
 * profile. Initialize(profileInfo) must be called before the window first loads, because
 * AwakeFromNib fills the controls from the stored profile. For an optional dialog, a repeating 200
 * ms timer counts down to an automatic close and a checkbox is shown. Otherwise both are hidden
 * and the window is shortened. Closing by timeout or by Cancel stops the timer and saves the
 * checkbox state into the settings.
 */
using System;
using System.Drawing;
using System.Timers;
using MonoMac.Foundation;
using MonoMac.AppKit;
using QUALAREN;
using QUALAREN.DataTypes;
using GARVELIN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("LoginNotificationWindowController")]
    public class LoginNotificationWindowController : NSWindowController
    {
		/// <summary>
		/// Height of the countdown text and checkbox area, removed when the dialog is not optional.
		/// </summary>
		private const float WindowOptionalPartHeight = 59;
		private readonly DispatcherTimer _timer;
		private DateTime _timerStartTime;
	    private ProfileInfo _profileInfo;
		private string _autoCloseTimerText;
		private float _windowOriginalHeight;

        public LoginNotificationWindowController(IntPtr handle) : base(handle)
        {
        }
        [Export("initWithCoder:")]
        public LoginNotificationWindowController(NSCoder coder) : base(coder)
        {
        }
        public LoginNotificationWindowController()
            : base("LoginNotificationWindow")
        {
	        // Ticks every 200 ms so the countdown follows the clock closely; it runs only once
	        // Initialize starts it for an optional dialog.
	        _timer = new DispatcherTimer {AutoReset = true, Interval = 200};
	        _timer.Elapsed += Timer_Elapsed;
        }

		// Use the outlet to get the current form's window
	    public new LoginNotificationWindow Window => (LoginNotificationWindow) base.Window;

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

		    // The nib text is kept as a format template before it is overwritten, so each refresh
		    // formats from the original and not from the last result.
		    _autoCloseTimerText = AutoCloseTimerText.StringValue;
			// Captured before Initialize can shrink the window, so every later call works from the
			// full height.
			_windowOriginalHeight = Window.Frame.Height;
			Initialize();
		}

		public void Initialize(ProfileInfo profileInfo)
	    {
			if (profileInfo == null)
			{
				throw new ArgumentNullException("profileInfo");
			}

		    _profileInfo = profileInfo;

			// If the window is already loaded, the controls are refilled now; otherwise
			// AwakeFromNib does it on load.
			if (IsWindowLoaded)
			{
				Initialize();
			}
	    }

	    private void Initialize()
	    {
		    var billingInfo = _profileInfo.BillingInfo;
	        var promotionInfo = _profileInfo.PromotionInfo;

			NotificationText.StringValue = billingInfo.NotificationText;
	        Banner.Image = new NSImage(new NSUrl(promotionInfo.ImageUrl));
			Banner.AlternateImage = Banner.Image;
			WarnAgain.State = NSCellStateValue.Off;

		    float height;
			if (billingInfo.NotificationType == BillingNotificationType.DialogOptional)
		    {
				AutoCloseTimerText.Hidden = false;
			    WarnAgain.Hidden = false;
			    TimerTextRefresh(new TimeSpan());
				_timerStartTime = DateTime.Now;
			    _timer.Start();
			    height = _windowOriginalHeight;
			}
		    else
		    {
			    AutoCloseTimerText.Hidden = true;
				WarnAgain.Hidden = true;
			    // Example: an original height of 300 gives 241 for a non-optional dialog.
			    height = _windowOriginalHeight - WindowOptionalPartHeight;
			}

		    Window.SetFrame(new RectangleF(Window.Frame.X, Window.Frame.Y, Window.Frame.Width, height), true);
	    }

		private void TimerTextRefresh(TimeSpan timeElapsed)
		{
			// The template receives the seconds left, AutoCloseInterval minus the seconds elapsed,
			// so an empty TimeSpan shows the full interval.
			AutoCloseTimerText.StringValue = string.Format(_autoCloseTimerText, Formatter.SecondsToString(Constants.DialogBox.AutoCloseInterval - timeElapsed.Seconds));
		}

	    private void DialogClose()
		{
			_timer.Stop();
			// A checked box stores false, so the account message is not shown again.
			ServiceLocator.SettingsProvider.AccountMessageShow = !WarnAgain.State.ToNullableOfBoolean().Value;
			CocoaHelper.DialogClose(Window);
		}

	    void Timer_Elapsed(object sender, ElapsedEventArgs e)
	    {
		    try
		    {
				var timeElapsed = DateTime.Now - _timerStartTime;

				// Once the interval is reached, the dialog closes itself, which also stops the
				// timer; until then each tick only updates the countdown.
				if (timeElapsed.Seconds >= Constants.DialogBox.AutoCloseInterval)
				{
					DialogClose();
				}
				else
				{
					TimerTextRefresh(timeElapsed);
				}
			}
		    catch (Exception ex)
		    {
			    ServiceLocator.ExceptionManager.Handle(ex);
		    }
	    }

	    [Action("Cancel_Activated:")]
	    private void Cancel_Activated(NSButton sender)
		{
			try
			{
				DialogClose();
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

	    [Action("Banner_Activated:")]
	    private void Banner_Activated(NSButton sender)
		{
			try
			{
				ServiceLocator.EnvironmentManager.OpenLink(_profileInfo.PromotionInfo.PromotionUrl);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

	    [Outlet]
	    private NSTextField AutoCloseTimerText { get; set; }

	    [Outlet]
	    private NSButton Banner { get; set; }

	    [Outlet]
	    private NSTextField NotificationText { get; set; }

	    [Outlet]
	    private NSButton WarnAgain { get; set; }

	    private void ReleaseDesignerOutlets()
	    {
		    if (AutoCloseTimerText != null)
		    {
			    AutoCloseTimerText.Dispose();
			    AutoCloseTimerText = null;
		    }

		    if (Banner != null)
		    {
			    Banner.Dispose();
			    Banner = null;
		    }

		    if (NotificationText != null)
		    {
			    NotificationText.Dispose();
			    NotificationText = null;
		    }

		    if (WarnAgain != null)
		    {
			    WarnAgain.Dispose();
			    WarnAgain = null;
		    }
	    }
    }
}
