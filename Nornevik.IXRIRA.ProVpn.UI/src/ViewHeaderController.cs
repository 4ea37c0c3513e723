/*
 * Drives the header view that shows whether the VPN is connected. The Unity container builds it
 * with the VPN client engine. At construction it subscribes to the engine's notifier, whose
 * connected-state entered and exited events switch between two panels. When the nib loads, each
 * panel's title gets a three-line, right-aligned attributed text from resources, and the logo and
 * status images are set. The disconnected panel is shown first. Handler errors go to the exception
 * manager, so they do not escape into the notifier.
 */
using System;
using MonoMac.Foundation;
using MonoMac.AppKit;
using Unity;
using Nornevik.IXRIRA.ProVpn.UI.Properties;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewHeaderController")]
    public class ViewHeaderController : NSViewController
    {
	    readonly IVpnClientEngine _vpnClientEngine;

        public ViewHeaderController(IntPtr handle) : base(handle)
        {
        }
        [Export("initWithCoder:")]
        public ViewHeaderController(NSCoder coder) : base(coder)
        {
        }
        /// <summary>
        /// Marks this constructor for Unity, so the container supplies the engine; the
        /// native-handle and coder constructors leave the engine unset and subscribe to nothing.
        /// </summary>
        [InjectionConstructor]
        public ViewHeaderController(IVpnClientEngine vpnClientEngine)
            : base("ViewHeader", NSBundle.MainBundle)
        {
            if (vpnClientEngine == null)
            {
                throw new ArgumentNullException("vpnClientEngine");
            }

	        _vpnClientEngine = vpnClientEngine;
			// Subscribes once per controller, at construction, before the view has been loaded.
			StateTransitionNotifierSubscribe(_vpnClientEngine.StateTransitionNotifier);
        }

        // Use the outlet to get the current form's View
	    public new ViewHeader View => (ViewHeader) base.View;

		public override void AwakeFromNib()
        {
            base.AwakeFromNib();

	        StatusTitleSet(StatusDisconnectedTitle, Resources.StatusDisconnectedTitle,
		        Resources.StatusDisconnectedTrafficEncryption, Resources.StatusDisconnectedTrafficEncryptionState,
		        Resources.StatusDisconnectedOnlineIdentity, Resources.StatusDisconnectedOnlineIdentityState);
	        StatusTitleSet(StatusConnectedTitle, Resources.StatusConnectedTitle, Resources.StatusConnectedTrafficEncryption,
		        Resources.StatusConnectedTrafficEncryptionState, Resources.StatusConnectedOnlineIdentity,
		        Resources.StatusConnectedOnlineIdentityState);

			CocoaHelper.ImageSet(LogoImageView, "ixrira_logo");
			CocoaHelper.ImageSet(StatusConnectedImage, "status_connected");
			CocoaHelper.ImageSet(StatusDisconnectedImage, "status_not_connected");

			// The header always starts in the disconnected layout; only a later
			// ConnectedStateEntered event switches it.
			StateChange(false);
		}

	    /// <summary>
	    /// Builds three lines: the status title in the menu title colour, then the traffic
	    /// encryption line and the online identity line. Each of those two lines has its label in
	    /// the small system font followed by its state in small bold, both in the unimportant
	    /// colour.
	    /// </summary>
	    void StatusTitleSet(NSTextField textField, string statusTitle, string trafficEncryption, string trafficEncryptionState, string onlineIdentity, string onlineIdentityState)
	    {
		    var attributedString = new NSMutableAttributedString();
		    attributedString.Append(new NSAttributedString(statusTitle,
			    new NSStringAttributes {ForegroundColor = Theme.FontColor.MenuTitleNormal}));

		    // A label and its state are appended with no separator, so any spacing between them
		    // must come from the resource strings.
		    attributedString.Append(new NSAttributedString(Environment.NewLine));
		    attributedString.Append(new NSAttributedString(trafficEncryption,
			    new NSStringAttributes {ForegroundColor = Theme.FontColor.Unimportant, Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize)}));
		    attributedString.Append(new NSAttributedString(trafficEncryptionState,
			    new NSStringAttributes {ForegroundColor = Theme.FontColor.Unimportant, Font = NSFont.BoldSystemFontOfSize(NSFont.SmallSystemFontSize)}));

		    attributedString.Append(new NSAttributedString(Environment.NewLine));
		    attributedString.Append(new NSAttributedString(onlineIdentity,
			    new NSStringAttributes {ForegroundColor = Theme.FontColor.Unimportant, Font = NSFont.SystemFontOfSize(NSFont.SmallSystemFontSize)}));
		    attributedString.Append(new NSAttributedString(onlineIdentityState,
			    new NSStringAttributes {ForegroundColor = Theme.FontColor.Unimportant, Font = NSFont.BoldSystemFontOfSize(NSFont.SmallSystemFontSize)}));

		    // Applied after every part is appended and over the full length, so all three lines
		    // are right-aligned.
		    attributedString.AddAttribute(NSAttributedString.ParagraphStyleAttributeName,
			    new NSMutableParagraphStyle {Alignment = NSTextAlignment.Right}, new NSRange(0, attributedString.Length));

		    textField.AttributedStringValue = attributedString;
	    }

	    void StateTransitionNotifierSubscribe(IStateTransitionNotifier stateTransitionNotifier)
	    {
		    stateTransitionNotifier.ConnectedStateEntered += StateTransitionNotifier_ConnectedStateEntered;
			stateTransitionNotifier.ConnectedStateExited += StateTransitionNotifier_ConnectedStateExited;
		}

	    void StateTransitionNotifier_ConnectedStateEntered(object sender, EventArgs e)
	    {
		    try
		    {
				StateChange(true);
			}
		    catch (Exception ex)
		    {
			    ServiceLocator.ExceptionManager.Handle(ex);
		    }
	    }

	    void StateTransitionNotifier_ConnectedStateExited(object sender, EventArgs e)
	    {
		    try
		    {
			    StateChange(false);
		    }
		    catch (Exception ex)
		    {
			    ServiceLocator.ExceptionManager.Handle(ex);
		    }
	    }

	    /// <summary>
	    /// Sets both panels on every call, so exactly one is visible whatever the previous state
	    /// was.
	    /// </summary>
	    void StateChange(bool isConnected)
	    {
		    if (isConnected)
		    {
				StatusConnectedPanel.Hidden = false;
			    StatusDisconnectedPanel.Hidden = true;
			}
		    else
		    {
			    StatusDisconnectedPanel.Hidden = false;
			    StatusConnectedPanel.Hidden = true;
			}
	    }

	    [Outlet]
	    private NSImageView LogoImageView { get; set; }

	    [Outlet]
	    private NSImageView StatusConnectedImage { get; set; }

	    [Outlet]
	    private NSBox StatusConnectedPanel { get; set; }

	    [Outlet]
	    private NSTextField StatusConnectedTitle { get; set; }

	    [Outlet]
	    private NSImageView StatusDisconnectedImage { get; set; }

	    [Outlet]
	    private NSBox StatusDisconnectedPanel { get; set; }

	    [Outlet]
	    private NSTextField StatusDisconnectedTitle { get; set; }

	    private void ReleaseDesignerOutlets()
	    {
		    if (LogoImageView != null)
		    {
			    LogoImageView.Dispose();
			    LogoImageView = null;
		    }

		    if (StatusConnectedImage != null)
		    {
			    StatusConnectedImage.Dispose();
			    StatusConnectedImage = null;
		    }

		    if (StatusConnectedPanel != null)
		    {
			    StatusConnectedPanel.Dispose();
			    StatusConnectedPanel = null;
		    }

		    if (StatusConnectedTitle != null)
		    {
			    StatusConnectedTitle.Dispose();
			    StatusConnectedTitle = null;
		    }

		    if (StatusDisconnectedImage != null)
		    {
			    StatusDisconnectedImage.Dispose();
			    StatusDisconnectedImage = null;
		    }

		    if (StatusDisconnectedPanel != null)
		    {
			    StatusDisconnectedPanel.Dispose();
			    StatusDisconnectedPanel = null;
		    }

		    if (StatusDisconnectedTitle != null)
		    {
			    StatusDisconnectedTitle.Dispose();
			    StatusDisconnectedTitle = null;
		    }
	    }
    }
}
