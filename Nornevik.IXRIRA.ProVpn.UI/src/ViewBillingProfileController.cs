/*
 * Shows the user's name, billing cycle and plan prices taken from the profile service, and keeps
 * them current. After the nib loads, it subscribes to three service events and then renders the
 * current state once. An update start shows the spinners and hides the name and cycle fields. An
 * update completion redraws those fields and reverses the visibility change, and a plan change
 * redraws the prices. Missing data is shown as "N/A", and every event and button handler passes
 * exceptions to the exception manager.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using QUALAREN;
using QUALAREN.DataTypes;
using QUALAREN.Services;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Unity;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewBillingProfileController")]
    public partial class ViewBillingProfileController : ViewController
    {
        readonly IProfileService _profileService;

        public ViewBillingProfileController (IntPtr handle) : base (handle)
        {
        }
        [Export("initWithCoder:")]
        public ViewBillingProfileController (NSCoder coder) : base (coder)
        {
        }

        /// <summary>
        /// The profile service is required. Every display method reads from it, and AwakeFromNib
        /// subscribes to its events.
        /// </summary>
        [InjectionConstructor]
        public ViewBillingProfileController(IProfileService profileService)
            : base("ViewBillingProfile", NSBundle.MainBundle)
        {
            if (profileService == null)
            {
                throw new ArgumentNullException("profileService");
            }

            _profileService = profileService;
        }

        new public ViewBillingProfile View
        {
            get { return (ViewBillingProfile)base.View; }
        }

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

            // The cycle field gets a vertically aligning cell that keeps the old cell's font,
            // because its text spans two lines.
            textFieldBillingCycle.Cell = new NSTextFieldCellVerticalAlign(textFieldBillingCycle.Cell.Font);

            // Both spinners start hidden. The call below shows them again if a refresh is already
            // running.
            CocoaHelper.Hide(UsernameSpinner, this);
            CocoaHelper.Hide(BillingCycleSpinner, this);
            
            _profileService.ProfileInfoUpdateStarted += ProfileService_ProfileInfoUpdateStarted;
            _profileService.ProfileInfoUpdateCompleted += ProfileService_ProfileInfoUpdateCompleted;
            _profileService.BillingPlanInfoChanged += ProfileService_BillingPlanInfoChanged;

            // The handlers were only attached just now, so an update that began earlier must be
            // read from IsBillingInfoUpdating, not from the event.
            ProfileInfoVisibilityChange(_profileService.IsBillingInfoUpdating);
            ProfileInfoUpdate();
            BillingPlanInfoUpdate();
        }

        private void ProfileService_ProfileInfoUpdateStarted(object sender, EventArgs e)
        {
            try
            {
                ProfileInfoVisibilityChange(true);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void ProfileService_ProfileInfoUpdateCompleted(object sender, EventArgs e)
        {
            try
            {
                ProfileInfoUpdate();
                ProfileInfoVisibilityChange(false);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void ProfileService_BillingPlanInfoChanged(object sender, EventArgs e)
        {
            try
            {
                BillingPlanInfoUpdate();
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void ProfileInfoUpdate()
        {
            var profileInfo = _profileService.ProfileInfo;
            // An empty username counts as missing. In that case the field shows "N/A" and the
            // manage-billing button is disabled.
            if (profileInfo != null && !string.IsNullOrEmpty(profileInfo.Username))
            {
                textFieldBillingUserName.StringValue = profileInfo.Username;
                buttonManageBilling.Enabled          = true;
            }   
            else
            {
                textFieldBillingUserName.StringValue = "N/A";
                buttonManageBilling.Enabled          = false;
            }
               
            if (profileInfo != null && profileInfo.BillingInfo != null)
            {
                // Builds the text from the period, a line break, a verb, the expiry date and a day
                // count. For example, Expiry "-3" gives "Expired <date> ( 3 days ago )" on the
                // second line, and Expiry "12" gives "Ends <date> ( 12 days )".
                textFieldBillingCycle.StringValue =
                    string.Format("{0}{1}{2} {3} ( {4} )",
                                  profileInfo.BillingInfo.Period.Trim(),
                                  Environment.NewLine,
                                  ExpiredDescription(profileInfo.BillingInfo.Expiry.Trim()),
                                  profileInfo.BillingInfo.ExpiresOn.Value.ToShortDateString(),
                                  ExpiryDaysDescription(profileInfo.BillingInfo.Expiry.Trim()));
            }
            else
                textFieldBillingCycle.StringValue = "N/A";
        }

        private void BillingPlanInfoUpdate()
        {
            var billingPlanInfo = _profileService.BillingPlanInfo;
            if (billingPlanInfo != null)
            {
                textFieldPricing1Month.StringValue   = billingPlanInfo.PricePerMonth;
                textFieldPricing6Months.StringValue  = billingPlanInfo.PricePer6Months;
                textFieldPricing12Months.StringValue = billingPlanInfo.PricePerYear;
            }
            else
            {
                textFieldPricing1Month.StringValue   = "N/A";
                textFieldPricing6Months.StringValue  = "N/A";
                textFieldPricing12Months.StringValue = "N/A";
            }
        }

        /// <summary>
        /// Any hyphen in the trimmed expiry text marks the plan as expired. "-1" gives "Expired"
        /// and "5" gives "Ends".
        /// </summary>
        private string ExpiredDescription(string Expiry)
        {
            return Expiry.Contains("-") ? "Expired" : "Ends";
        }
        private string ExpiryDaysDescription(string expiry)
        {
            int days = 0;
            // Text that is not an integer, such as "" or "abc", yields an empty string, which
            // leaves just "(  )" in the cycle text.
            if (!int.TryParse(expiry, out days))
            {
                return string.Empty;
            }

            string daysDescription = Math.Abs(days).ToString();
            // Only a magnitude of exactly 1 is singular, so 1 and -1 give "1 day", while 0 gives
            // "0 days" without "ago".
            daysDescription += Math.Abs(days) == 1 ? " day" : " days";
            if (days < 0)
            {
                daysDescription += " ago";
            }

            return daysDescription;
        }

        /// <summary>
        /// A true value means a refresh is in progress: the spinners are shown and the two profile
        /// fields are hidden. The pricing fields are not affected.
        /// </summary>
        private void ProfileInfoVisibilityChange(bool isHidden)
        {
            if (isHidden)
            {
                CocoaHelper.Show(UsernameSpinner, this);
                CocoaHelper.Show(BillingCycleSpinner, this);
            }
            else
            {
                CocoaHelper.Hide(UsernameSpinner, this);
                CocoaHelper.Hide(BillingCycleSpinner, this);
            }

            textFieldBillingUserName.Hidden = isHidden;
            textFieldBillingCycle.Hidden    = isHidden;
        }

        partial void buttonClickedManageBilling(NSButton sender)
        {
            try
            {
                // Opens a fixed web address through the environment manager, and any failure goes
                // to the exception manager.
                ServiceLocator.EnvironmentManager.OpenLink("https://account-portal.example/vpncontrol/myaccounts");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        partial void buttonClickedOrderPlans(NSButton sender)
        {
            try
            {
                // Works like the manage-billing handler but opens a different fixed address.
                ServiceLocator.EnvironmentManager.OpenLink("https://account-portal.example/vpncontrol/myaccounts/order");
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }
    }
}
