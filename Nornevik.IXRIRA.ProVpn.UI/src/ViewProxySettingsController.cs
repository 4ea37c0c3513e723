/*
 * Edits the engine's proxy settings for a direct connection, an HTTP proxy or a SOCKS proxy, in
 * both directions. UpdateUI copies the service's type, address, port and authentication flag into
 * the controls, once at AwakeFromNib and again on every ProxyTypeChanged event. The text-field
 * Changed handlers and the checkbox action write each edit straight back to the service. They
 * choose the HTTP or SOCKS members from whichever radio cell is on. Host name validity comes from
 * the service's validated events and from the local check in UpdateServerHostNameWarnings; both
 * store it in _hostNameValueValidity, which OnNavigatedFrom reads before letting the user leave.
 * The radio actions only set ProxyType, and the controls are refreshed through the event that
 * setter raises.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using MonoMac.AppKit;
using MonoMac.Foundation;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using GARVELIN;
using QUALAREN;
using QUALAREN.Managers;
using ELDERIA;
using Unity;


namespace Nornevik.IXRIRA.ProVpn.UI
{
	[Register("ViewProxySettingsController")]
	public class ViewProxySettingsController : ViewController
	{

		#region Fields

		[SuppressMessage ("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		readonly IProxyServerService _proxyServerManagerService;

		[SuppressMessage ("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields")]
		readonly IVpnClientManager _vpnClientManager;

		/// <summary>
		/// Read once from resources; UpdateUI switches boxServerProperties.Title between these two
		/// depending on the proxy type.
		/// </summary>
		readonly string _groupBoxTitleHttpProxySettings;
		readonly string _groupBoxTitleSocksProxySettings;

		/// <summary>
		/// Holds the last result reported by the proxy service's validation events and stays at the
		/// enum's default until one arrives. OnNavigatedFrom blocks only on Invalid; a blank
		/// address is caught there by its own string check.
		/// </summary>
		HostNameValueValidity _hostNameValueValidity;

		#endregion

		#region ******** Constructors  ********

		// Called when created from unmanaged code
		public ViewProxySettingsController(IntPtr handle)
			: base(handle)
		{
		}

		// Called when created directly from a XIB file
		[Export("initWithCoder:")]
		public ViewProxySettingsController(NSCoder coder)
			: base(coder)
		{
		}

		/// <summary>
		/// Both services come from the engine, and a null one throws ArgumentNullException before
		/// any event is subscribed.
		/// </summary>
		[InjectionConstructor]
		public ViewProxySettingsController(IVpnClientEngine engine) 
			: base("ViewProxySettings",NSBundle.MainBundle )
		{
			var vpnClientManager = engine.VpnClientManager;
			var proxyServerManagerService = engine.ProxyServerService;

			if (proxyServerManagerService == null)
			{
				throw new ArgumentNullException("proxyServerManagerService");
			}

			if (vpnClientManager == null)
			{
				throw new ArgumentNullException("vpnClientManager");
			}

			if (proxyServerManagerService == null)
			{
				throw new ArgumentNullException("viewContainer");
			}

			_groupBoxTitleHttpProxySettings = Properties.Resources.HttpsProxyServerSettingsBoxTitle;
			_groupBoxTitleSocksProxySettings = Properties.Resources.SocksProxyServerSettingsBoxTitle;

			_proxyServerManagerService = proxyServerManagerService;

			// ProxyTypeChanged is the only route from a radio selection to UpdateUI, because the
			// radio actions change the service and do nothing else.
			_proxyServerManagerService.ProxyTypeChanged += HandleProxyTypeChanged;
			// The HTTP and SOCKS validation events share one handler, so _hostNameValueValidity
			// holds whichever server was validated last.
			_proxyServerManagerService.ProxyHttpServerValidated += HandleProxyServerValidated;
			_proxyServerManagerService.ProxySocksServerValidated += HandleProxyServerValidated;

			_vpnClientManager = vpnClientManager;

		}
		#endregion

		#region Outlets

		#pragma warning disable 169
		[Outlet]
		NSBox boxServerProperties { get; set; }

		[Outlet]
		NSButton buttonSave { get; set; }

		[Outlet]
		NSButton CheckBoxAuthenticationRequired { get; set; }

		[Outlet]
		NSImageView ImageWarning { get; set; }

		[Outlet]
		NSTextField LabelPassword { get; set; }

		[Outlet]
		NSTextField LabelUsername { get; set; }

		[Outlet]
		NSMatrix matrixProxyType { get; set; }

		[Outlet]
		NSBox ProxyWarningBox { get; set; }

		[Outlet]
		NSImageView ProxyWarningImage { get; set; }

		[Outlet]
		NSTextField ProxyWarningText { get; set; }

		/// <summary>
		/// These three cells are what CurrentProxyTypeGet reads; UpdateUI switches exactly one of
		/// them on for each proxy type.
		/// </summary>
		[Outlet]
		NSButtonCell RadioButtonDirectConnection { get; set; }

		[Outlet]
		NSButtonCell RadioButtonHttpProxy { get; set; }

		[Outlet]
		NSButtonCell RadioButtonSocksProxy { get; set; }

		[Outlet]
		NSStepper StepperPort { get; set; }

		[Outlet]
		NSTextField textFieldAddress { get; set; }

		[Outlet]
		NSTextField textFieldPassword { get; set; }

		[Outlet]
		NSTextField TextFieldPort { get; set; }

		[Outlet]
		NSTextField textFieldUsername { get; set; }

		[Outlet]
		NSTextFieldCell TextFieldWarning { get; set; }
		#pragma warning restore 169

		/// <summary>
		/// Each outlet is disposed and then set to null, so a second call skips the ones already
		/// released.
		/// </summary>
		void ReleaseDesignerOutlets()
		{
			if (boxServerProperties != null) {
				boxServerProperties.Dispose ();
				boxServerProperties = null;
			}

			if (buttonSave != null) {
				buttonSave.Dispose ();
				buttonSave = null;
			}

			if (CheckBoxAuthenticationRequired != null) {
				CheckBoxAuthenticationRequired.Dispose ();
				CheckBoxAuthenticationRequired = null;
			}

			if (ImageWarning != null) {
				ImageWarning.Dispose ();
				ImageWarning = null;
			}

			if (LabelPassword != null) {
				LabelPassword.Dispose ();
				LabelPassword = null;
			}

			if (LabelUsername != null) {
				LabelUsername.Dispose ();
				LabelUsername = null;
			}

			if (matrixProxyType != null) {
				matrixProxyType.Dispose ();
				matrixProxyType = null;
			}

			if (ProxyWarningBox != null) {
				ProxyWarningBox.Dispose ();
				ProxyWarningBox = null;
			}

			if (ProxyWarningImage != null) {
				ProxyWarningImage.Dispose ();
				ProxyWarningImage = null;
			}

			if (ProxyWarningText != null) {
				ProxyWarningText.Dispose ();
				ProxyWarningText = null;
			}

			if (RadioButtonDirectConnection != null) {
				RadioButtonDirectConnection.Dispose ();
				RadioButtonDirectConnection = null;
			}

			if (RadioButtonHttpProxy != null) {
				RadioButtonHttpProxy.Dispose ();
				RadioButtonHttpProxy = null;
			}

			if (RadioButtonSocksProxy != null) {
				RadioButtonSocksProxy.Dispose ();
				RadioButtonSocksProxy = null;
			}

			if (StepperPort != null) {
				StepperPort.Dispose ();
				StepperPort = null;
			}

			if (textFieldAddress != null) {
				textFieldAddress.Dispose ();
				textFieldAddress = null;
			}

			if (textFieldPassword != null) {
				textFieldPassword.Dispose ();
				textFieldPassword = null;
			}

			if (TextFieldPort != null) {
				TextFieldPort.Dispose ();
				TextFieldPort = null;
			}

			if (textFieldUsername != null) {
				textFieldUsername.Dispose ();
				textFieldUsername = null;
			}

			if (TextFieldWarning != null) {
				TextFieldWarning.Dispose ();
				TextFieldWarning = null;
			}
		}

		#endregion

		/// <summary>
		/// A plain cast: if the nib's root view is of another type, this throws
		/// InvalidCastException.
		/// </summary>
		public new ViewProxySettings View
		{
			get
			{
				return (ViewProxySettings)base.View;
			}
		}

		#region Methods
		#pragma warning disable 169
		/// <summary>
		/// Handlers are attached here rather than in the constructor because the outlets are only
		/// connected once the nib has loaded; UpdateUI runs last so it fills controls that already
		/// exist.
		/// </summary>
		public override void AwakeFromNib()
		{
			base.AwakeFromNib();

			textFieldAddress.Changed += HandleServerNameChanged;

			TextFieldPort.Changed += HandlePortChanged;
			textFieldUsername.Changed += HandleUserNameChanged;
			textFieldPassword.Changed += HandlePasswordChanged;

			ImageWarning.Hidden = true;
			// The host name warning starts hidden and empty until UpdateUI or a validation event
			// sets it.
			TextFieldWarning.StringValue = string.Empty;

			ProxyWarningImage.Image = NSImage.ImageNamed (NSImageName.CautionIcon);

			UpdateUI();
		}
		#pragma warning restore 169

		/// <summary>
		/// Returning false keeps the user on the page. The checks stop at the first failure and
		/// show one warning for it. With Direct, navigation is always allowed. Example: HTTP with
		/// address "proxy", authentication on and an empty username shows the username message and
		/// returns false. The comparisons are against the exact empty string, so a username of "  "
		/// passes.
		/// </summary>
		public override bool OnNavigatedFrom()
		{

			var isValid = true;

			switch (_proxyServerManagerService.ProxyType)
			{

				case WebProxyType.None:
					break;

				case WebProxyType.Http:
				case WebProxyType.Socks:

					// check for empty address.
					if (textFieldAddress.StringValue == string.Empty)
					{
						ServiceLocator.MessageService.MessageShow(Properties.Resources.EnterValidProxyServerAddress,
							Properties.Resources.ProxyServerAddressIsBlank,
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);

						isValid = false;
					}
					else if (_hostNameValueValidity == HostNameValueValidity.Invalid)
					{
						ServiceLocator.MessageService.MessageShow(Properties.Resources.EnterProxyServerNameInValidFormat,
							Properties.Resources.ProxyServerNameHasInvalidFormat,
							MessageBoxButtons.OK,
							MessageBoxIcon.Warning);

						isValid = false;
					}
					else if (CheckBoxAuthenticationRequired.State == NSCellStateValue.On)
					{

						if (textFieldUsername.StringValue == string.Empty)
						{
							ServiceLocator.MessageService.MessageShow(Properties.Resources.EnterValidProxyServerUsername,
								Properties.Resources.ProxyServerUsernameIsBlank,
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning);

							isValid = false;
						}
						else if (textFieldPassword.StringValue == string.Empty)
						{

							ServiceLocator.MessageService.MessageShow(Properties.Resources.EnterValidProxyServerPassword,
								Properties.Resources.ProxyServerPasswordIsBlank,
								MessageBoxButtons.OK,
								MessageBoxIcon.Warning);

							isValid = false;
						}
					}

					break;

				// An enum value other than None, Http or Socks throws instead of allowing
				// navigation.
				default:
					throw new ArgumentOutOfRangeException();
			}

			return isValid;
		}
		
		/// <summary>
		/// Stores the reported validity first, so OnNavigatedFrom sees it, then updates the inline
		/// warning to match.
		/// </summary>
		void HandleProxyServerValidated (object sender, ProxyServerNameValidatedArgs args)
		{
			_hostNameValueValidity = args.HostNameValueValidity;
			
			HostNameInvalidWarningShow(args.HostNameValueValidity);
		}

		void HandleProxyTypeChanged (object sender, EventArgs e)
		{
			UpdateUI();
		}

		/// <summary>
		/// Passing true hides the box.
		/// </summary>
		void HideProxyWarning(bool isEnabled)
		{
			ProxyWarningBox.Hidden = isEnabled;
		}

		/// <summary>
		/// Rebuilds every control from the service's current settings.
		/// </summary>
		void UpdateUI()
		{
			// string.Contains is an ordinal, case-sensitive match, so "PPTP" must appear in upper
			// case. Example: "PPTP-1" matches and "pptp" does not. A match shows ProxyWarningBox,
			// and only for the HTTP and SOCKS cases.
			var showTorWarning = _vpnClientManager.VpnClientSelected.Contains("PPTP");

			switch (_proxyServerManagerService.ProxyType)
			{
				case WebProxyType.None:

					RadioButtonDirectConnection.State = NSCellStateValue.On;
					RadioButtonHttpProxy.State = NSCellStateValue.Off;
					RadioButtonSocksProxy.State = NSCellStateValue.Off;
					
					// For Direct the server box is only hidden; its fields keep whatever text they
					// held before.
					boxServerProperties.Hidden = true;
					
					HideProxyWarning(true);
					break;

				case WebProxyType.Http:

					// The radio states must be set before UpdateCredentialsUI runs, because that
					// method picks HTTP or SOCKS fields through CurrentProxyTypeGet, which reads
					// these cells.
					RadioButtonDirectConnection.State = NSCellStateValue.Off;
					RadioButtonHttpProxy.State = NSCellStateValue.On;
					RadioButtonSocksProxy.State = NSCellStateValue.Off;

					boxServerProperties.Title = _groupBoxTitleHttpProxySettings;
					boxServerProperties.Hidden = false;

					textFieldAddress.StringValue = _proxyServerManagerService.ProxyHttpServer;
					TextFieldPort.StringValue = _proxyServerManagerService.ProxyHttpPort.ToString();

					// Puts keyboard focus in the address field whenever a proxy type is shown.
					textFieldAddress.BecomeFirstResponder();

					var authenticationRequired = _proxyServerManagerService.ProxyHttpAuthenticationRequired;
					// The checkbox mirrors the service flag. UpdateCredentialsUI then fills the
					// credential fields from the service when the flag is on, or clears them when
					// it is off.
					CheckBoxAuthenticationRequired.State = authenticationRequired? NSCellStateValue.On: NSCellStateValue.Off;
					UpdateCredentialsUI(authenticationRequired);

					HideProxyWarning(!showTorWarning);
					
					break;
					
				case WebProxyType.Socks:

					RadioButtonDirectConnection.State = NSCellStateValue.Off;
					RadioButtonHttpProxy.State = NSCellStateValue.Off;
					RadioButtonSocksProxy.State = NSCellStateValue.On;

					boxServerProperties.Title = _groupBoxTitleSocksProxySettings;
					boxServerProperties.Hidden = false;

					// The SOCKS case does the same as HTTP but uses the SOCKS members and title.
					textFieldAddress.StringValue	 = _proxyServerManagerService.ProxySocksServer;
					TextFieldPort.StringValue = _proxyServerManagerService.ProxySocksPort.ToString();

					textFieldAddress.BecomeFirstResponder();

					var authenticationRequiredSocks = _proxyServerManagerService.ProxySocksAuthenticationRequired;
					CheckBoxAuthenticationRequired.State = authenticationRequiredSocks? NSCellStateValue.On: NSCellStateValue.Off;
					UpdateCredentialsUI(authenticationRequiredSocks);

					HideProxyWarning(!showTorWarning);
					
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}

			// Revalidates the address that was just placed in the field, so the inline warning
			// matches the newly shown proxy type.
			UpdateServerHostNameWarnings();
		}
		
		/// <summary>
		/// Maps a validity value to the inline warning. Invalid and Empty show the caution icon
		/// with different texts, and Valid hides the icon and clears the text.
		/// </summary>
		void HostNameInvalidWarningShow(HostNameValueValidity hostNameValueValidity)
		{
			switch (hostNameValueValidity)
			{
				case HostNameValueValidity.Invalid:
					ImageWarning.Hidden = false;
					ImageWarning.Image = NSImage.ImageNamed (NSImageName.CautionIcon);
					TextFieldWarning.StringValue = Properties.Resources.ServerHostnameHasInvalidFormat;
					break;

				case HostNameValueValidity.Empty:
					ImageWarning.Hidden = false;
					ImageWarning.Image = NSImage.ImageNamed (NSImageName.CautionIcon);
					TextFieldWarning.StringValue = Properties.Resources.ServerHostNameMustNotBeBlank;
					break;

				case HostNameValueValidity.Valid:
					ImageWarning.Hidden = true;
					TextFieldWarning.StringValue = string.Empty;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Validates locally instead of waiting for a service event, and overwrites
		/// _hostNameValueValidity with the result. Exceptions go to the exception manager, so a
		/// failure here does not escape UpdateUI or AwakeFromNib.
		/// </summary>
		void UpdateServerHostNameWarnings()
		{

			try
			{

				switch (_proxyServerManagerService.ProxyType)
				{
					// For Direct the warning is cleared, but _hostNameValueValidity keeps its
					// previous value. OnNavigatedFrom ignores that value for Direct.
					case WebProxyType.None:
						HostNameInvalidWarningShow(HostNameValueValidity.Valid);
						break;

					case WebProxyType.Http:
					case WebProxyType.Socks:
					
					// Checks the text now in the field; when called from UpdateUI, that text is
					// the service's stored server.
					var warningType = ProxyServerManager.IPAddressHostNameValidate(textFieldAddress.StringValue);
					_hostNameValueValidity = warningType;

						HostNameInvalidWarningShow(warningType);
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Gets the current proxy type.
		/// </summary>
		/// <returns>The current proxy type.</returns>
		/// <exception cref="UnexpectedObjectStateException">Thrown in the case where the proxy servers not 
		/// in an expected state. ie proxy selected is something other than 
		/// NONE, HTTP, or SOCKS</exception>
		WebProxyType CurrentProxyTypeGet ()
		{
			WebProxyType proxyType;
			// The cells are checked in the order Direct, HTTP, SOCKS, and the first one that is on
			// decides the type.
			if (RadioButtonDirectConnection.State == NSCellStateValue.On) 
				proxyType = WebProxyType.None;
			else if (RadioButtonHttpProxy.State == NSCellStateValue.On) 
				proxyType = WebProxyType.Http;
			else if (RadioButtonSocksProxy.State == NSCellStateValue.On) 
				proxyType = WebProxyType.Socks;
			else {
				throw new UnexpectedObjectStateException ("this.RadioButtonDirectConnection.State");
			}
			return proxyType;
		}

		/// <summary>
		/// Sends each edit of the address to the server member for the selected type. Unlike the
		/// username and password, the address is stored without trimming. With Direct, nothing is
		/// stored.
		/// </summary>
		void HandleServerNameChanged (object sender, EventArgs e)
		{
			try
			{
				switch (CurrentProxyTypeGet())
				{
					case WebProxyType.None: 
						break;

					case WebProxyType.Http:
						_proxyServerManagerService.ProxyHttpServer = textFieldAddress.StringValue;
						break;

					case WebProxyType.Socks:
						_proxyServerManagerService.ProxySocksServer = textFieldAddress.StringValue;
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		void HandlePortChanged (object sender, EventArgs e)
		{
			try
			{
				// The port text is normalised first, and the stored port is parsed from that
				// adjusted text. IntegerValue reads the field's current string as a number.
				TextFieldPort.StringValue	= ProxyServerManager.PortValueValidateAndAdjust(TextFieldPort.StringValue);

				switch (CurrentProxyTypeGet())
				{
					case WebProxyType.None: 
						break;

					case WebProxyType.Http:
						_proxyServerManagerService.ProxyHttpPort = TextFieldPort.IntegerValue;
						break;

					case WebProxyType.Socks:
						_proxyServerManagerService.ProxySocksPort = TextFieldPort.IntegerValue;
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Leading and trailing spaces are trimmed before storing, so typing " bob " stores "bob"
		/// while the field still shows the spaces.
		/// </summary>
		void HandleUserNameChanged (object sender, EventArgs e)
		{
			try
			{
				switch (CurrentProxyTypeGet())
				{
					case WebProxyType.None: 
						break;

					case WebProxyType.Http:
						_proxyServerManagerService.ProxyHttpUser = textFieldUsername.StringValue.Trim();
						break;

					case WebProxyType.Socks:
						_proxyServerManagerService.ProxySocksUser = textFieldUsername.StringValue.Trim();
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Trimmed the same way as the username before it is stored for the selected proxy type.
		/// </summary>
		void HandlePasswordChanged (object sender, EventArgs e)
		{
			try
			{
				switch (CurrentProxyTypeGet())
				{
					case WebProxyType.None: 
						break;

					case WebProxyType.Http:
						_proxyServerManagerService.ProxyHttpPassword = textFieldPassword.StringValue.Trim();
						break;

					case WebProxyType.Socks:
						_proxyServerManagerService.ProxySocksPassword = textFieldPassword.StringValue.Trim();
						break;

					default:
						throw new ArgumentOutOfRangeException();
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		/// <summary>
		/// Updates the credentials UI elements.
		/// </summary>
		/// <param name="authenticationRequired">Authentication is required.</param>
		void UpdateCredentialsUI(bool authenticationRequired)
		{
			// Labels and fields are greyed out and disabled when authentication is off. For
			// Direct, only their look changes, because the switch below leaves the text alone.
			LabelUsername.TextColor = authenticationRequired
				? NSColor.ControlText
					: NSColor.DisabledControlText;

			LabelPassword.TextColor = authenticationRequired
				? NSColor.ControlText
					: NSColor.DisabledControlText;

			textFieldUsername.Enabled = authenticationRequired;
			textFieldUsername.BackgroundColor = authenticationRequired
				? NSColor.ControlBackground
					: NSColor.WindowBackground;

			textFieldPassword.Enabled = authenticationRequired;
			textFieldPassword.BackgroundColor = authenticationRequired
				? NSColor.ControlBackground
					: NSColor.WindowBackground;

			switch (CurrentProxyTypeGet())
			{
				case WebProxyType.None: 
					break;

				case WebProxyType.Http:
					// With authentication off the fields are emptied on screen; with it on they
					// are reloaded from the service's stored values.
					textFieldUsername.StringValue = authenticationRequired
						? _proxyServerManagerService.ProxyHttpUser : string.Empty;
					textFieldPassword.StringValue = authenticationRequired
						? _proxyServerManagerService.ProxyHttpPassword : string.Empty;
					break;

				case WebProxyType.Socks:
					textFieldUsername.StringValue = authenticationRequired
						? _proxyServerManagerService.ProxySocksUser : string.Empty;
					textFieldPassword.StringValue = authenticationRequired
						? _proxyServerManagerService.ProxySocksPassword : string.Empty;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Writes the authentication flag to the service for the selected type. When the flag is
		/// off, the stored user and password are set to empty strings. Example: unchecking with
		/// HTTP selected sets ProxyHttpUser and ProxyHttpPassword to "". Unlike the per-keystroke
		/// handlers, this stores the field text without trimming.
		/// </summary>
		void UpdateCredentialsSettings(bool authenticationRequired)
		{
			switch (CurrentProxyTypeGet())
			{
				case WebProxyType.None: 
					break;

				case WebProxyType.Http:
					_proxyServerManagerService.ProxyHttpAuthenticationRequired = authenticationRequired;
					_proxyServerManagerService.ProxyHttpUser = authenticationRequired
						? textFieldUsername.StringValue : string.Empty;
					_proxyServerManagerService.ProxyHttpPassword = authenticationRequired
						? textFieldPassword.StringValue : string.Empty;
					break;

				case WebProxyType.Socks:
					_proxyServerManagerService.ProxySocksAuthenticationRequired = authenticationRequired;
					_proxyServerManagerService.ProxySocksUser = authenticationRequired
						? textFieldUsername.StringValue : string.Empty;
					_proxyServerManagerService.ProxySocksPassword = authenticationRequired
						? textFieldPassword.StringValue : string.Empty;
					break;

				default:
					throw new ArgumentOutOfRangeException();
			}
		}
		#endregion
		
		#pragma warning disable 169
		/// <summary>
		/// The order matters. UpdateCredentialsUI first clears the fields or reloads them from the
		/// service, and UpdateCredentialsSettings then writes those field values back. Turning
		/// authentication on therefore writes back the values just loaded, and turning it off
		/// stores empty ones.
		/// </summary>
		[Action("CheckBoxAuthenticationRequiredActivated:")]
		void CheckBoxAuthenticationRequiredActivated(NSObject sender)
		{
			try
			{


				var authenticationRequired = CheckBoxAuthenticationRequired.State== NSCellStateValue.On;

				if (!authenticationRequired)
				{
					// Focus moves to the address field because the credential fields are about to
					// be disabled.
					textFieldAddress.BecomeFirstResponder();
				}

				UpdateCredentialsUI(authenticationRequired);
				UpdateCredentialsSettings(authenticationRequired);
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}
		#pragma warning restore 169

		#region Proxy Related Menu
		#pragma warning disable 169
		/// <summary>
		/// Each radio action only changes the service's ProxyType; the controls are redrawn through
		/// ProxyTypeChanged and UpdateUI. Any exception from the setter goes to the exception
		/// manager.
		/// </summary>
		[Action("RadioButtonSelectedNoProxy:")]
		void RadioButtonSelectedNoProxy(NSObject sender)
		{
			try
			{
				_proxyServerManagerService.ProxyType = WebProxyType.None;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("RadioButtonSelectedHttpProxy:")]
		void RadioButtonSelectedHttpProxy(NSObject sender)
		{
			try
			{
				_proxyServerManagerService.ProxyType = WebProxyType.Http;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}

		[Action("RadioButtonSelectedSocksProxy:")]
		void RadioButtonSelectedSocksProxy(NSObject sender)
		{
			try
			{
				_proxyServerManagerService.ProxyType = WebProxyType.Socks;
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle(ex);
			}
		}
		#pragma warning restore 169

		#endregion
	}
}
