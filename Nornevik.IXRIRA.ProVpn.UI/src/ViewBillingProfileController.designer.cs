using MonoMac.Foundation;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    partial class ViewBillingProfileController
    {
        [Outlet]
        MonoMac.AppKit.NSProgressIndicator BillingCycleSpinner { get; set; }

        [Outlet]
        MonoMac.AppKit.NSButton buttonManageBilling { get; set; }

        [Outlet]
        MonoMac.AppKit.NSTextField textFieldBillingCycle { get; set; }

        [Outlet]
        MonoMac.AppKit.NSTextField textFieldBillingUserName { get; set; }

        [Outlet]
        MonoMac.AppKit.NSTextField textFieldPricing12Months { get; set; }

        [Outlet]
        MonoMac.AppKit.NSTextField textFieldPricing1Month { get; set; }

        [Outlet]
        MonoMac.AppKit.NSTextField textFieldPricing6Months { get; set; }

        [Outlet]
        MonoMac.AppKit.NSProgressIndicator UsernameSpinner { get; set; }

        [Action ("buttonClickedManageBilling:")]
        partial void buttonClickedManageBilling (MonoMac.AppKit.NSButton sender);

        [Action ("buttonClickedOrderPlans:")]
        partial void buttonClickedOrderPlans (MonoMac.AppKit.NSButton sender);

        void ReleaseDesignerOutlets ()
        {
            if (buttonManageBilling != null) {
                buttonManageBilling.Dispose ();
                buttonManageBilling = null;
            }

            if (textFieldBillingCycle != null) {
                textFieldBillingCycle.Dispose ();
                textFieldBillingCycle = null;
            }

            if (textFieldBillingUserName != null) {
                textFieldBillingUserName.Dispose ();
                textFieldBillingUserName = null;
            }

            if (textFieldPricing12Months != null) {
                textFieldPricing12Months.Dispose ();
                textFieldPricing12Months = null;
            }

            if (textFieldPricing1Month != null) {
                textFieldPricing1Month.Dispose ();
                textFieldPricing1Month = null;
            }

            if (textFieldPricing6Months != null) {
                textFieldPricing6Months.Dispose ();
                textFieldPricing6Months = null;
            }

            if (UsernameSpinner != null) {
                UsernameSpinner.Dispose ();
                UsernameSpinner = null;
            }

            if (BillingCycleSpinner != null) {
                BillingCycleSpinner.Dispose ();
                BillingCycleSpinner = null;
            }
        }
    }
}
