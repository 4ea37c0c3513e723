/*
 * Binds the IP address settings view to the VPN client manager and the settings provider. It shows
 * the assigned address, forces a reconnect to get a new address, opens the selected
 * address-checking link and schedules periodic address changes. The schedule period is edited
 * through a minutes text field and stepper and a seconds text field and stepper. Every edit path
 * keeps zero minutes from leaving seconds below QUALAREN.Constants.MIN_IP_CYCLE_PERIOD and then
 * stores the total in seconds. Manager events subscribed in the injection constructor update the
 * address field and the change-IP button as the connection state changes.
 */
#region Using Directives

using System;
using System.Linq;

using MonoMac.Foundation;
using MonoMac.AppKit;

using Unity;

using QUALAREN;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using Nornevik.IXRIRA.ProVpn.UI.Properties;
    
#endregion

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewIPAddressSettingsController")]
    public class ViewIPAddressSettingsController: ViewController
    {        

        #region Fields - Instance

        /// <summary>
        /// Supplies address updates, connection state events and the reconnect and scheduled-change
        /// commands; only the injection constructor sets it, so the nib constructors leave it null.
        /// </summary>
        readonly IVpnClientManager _vpnClientManager;
        /// <summary>
        /// Persists whether scheduled changes are on and the period in seconds (IpCycle); the
        /// time-control handlers write it after each edit.
        /// </summary>
        readonly ISettingsProvider _settingsProvider;
                
        #endregion
        
        
        #region Constructors

        #region Default

        // Called when created from unmanaged code
        public ViewIPAddressSettingsController(IntPtr handle) : base(handle)
        {
        }
        
        // Called when created directly from a XIB file
        [Export("initWithCoder:")]
        public ViewIPAddressSettingsController(NSCoder coder) : base(coder)
        {
        }
        
        #endregion


        #region Custom
        
        
        /// <summary>
        /// Unity uses this constructor, which loads the ViewIPAddressSettings nib from the main
        /// bundle. The three handlers subscribed here write straight to outlets, so they expect the
        /// view to be loaded by the time the manager raises these events.
        /// </summary>
        [InjectionConstructor]
        public ViewIPAddressSettingsController(
            IVpnClientManager vpnClientManager,
            ISettingsProvider settingsProvider
            ): base("ViewIPAddressSettings", NSBundle.MainBundle)
        {
            if (vpnClientManager == null)
                throw new ArgumentNullException("vpnClientManager");

            if (settingsProvider == null)
                throw new ArgumentNullException("settingsProvider");
                        
            
            _vpnClientManager = vpnClientManager;
            _vpnClientManager.IpAddressNewChanged += HandleIpAddressNewChanged;
            _vpnClientManager.StateTransitionNotifier.DisconnectedStateEntered += HandleEnteredStateDisconnected;
            _vpnClientManager.StateTransitionNotifier.ConnectedStateEntered += HandleEnteredStateConnected;
            
            _settingsProvider = settingsProvider;            
        }

        #endregion
                        
        #endregion		
		
        
		
        #region EntryPoints - NSViewController

        public override void AwakeFromNib()
        {
			// Starts with the not-connected text; HandleIpAddressNewChanged replaces it when the
			// manager reports an address.
			textFieldAssignedIPAddress.StringValue = Resources.NotConnected;
            
            bool enableIpCycle = _settingsProvider.IsIpCycleEnabled;
            checkBoxSchedule.State = enableIpCycle == false ? NSCellStateValue.Off : NSCellStateValue.On;
            EnableTimeControls(enableIpCycle);
            // With scheduling on, a stored period below the minimum is replaced by 600 seconds
            // before the fields are filled.
            if (checkBoxSchedule.State == NSCellStateValue.On)
            {
                if (_settingsProvider.IpCycle < QUALAREN.Constants.MIN_IP_CYCLE_PERIOD)
                    _settingsProvider.IpCycle = 600; // a default setting if in a bad state
            }

            // Splits the stored period into minutes and seconds: 600 gives 10 and 0, and 135 gives
            // 2 and 15. The steppers are then seeded from the fields, so UpdatePersistedIpCycle,
            // which reads the steppers, starts from the same values.
            _textFieldMinutes.IntegerValue = _settingsProvider.IpCycle / 60;
            _textFieldSeconds.IntegerValue = _settingsProvider.IpCycle % 60;

            _textFieldMinutes.Editable = true;
            _stepperMinutes.IntegerValue = _textFieldMinutes.IntegerValue;

            _textFieldSeconds.Editable = true;
            _stepperSeconds.IntegerValue = _textFieldSeconds.IntegerValue;

            // The edit handlers are attached only after the fields hold the stored values.
            _textFieldMinutes.Changed += HandleTextFieldMinutesValueChanged;
            _textFieldSeconds.Changed += HandleTextFieldSecondsValueChanged;

            // Both description images show the same warning icon at its natural size, without
            // scaling.
            ImageScheduleIPAddressChangeDescription.ImageScaling = NSImageScale.None;
            ImageScheduleIPAddressChangeDescription.Image = ResourceManager.ImageGet("button_icon_warning2.png");
            ImageIPAddressCheckDescription.ImageScaling = NSImageScale.None;
            ImageIPAddressCheckDescription.Image = ResourceManager.ImageGet("button_icon_warning2.png");

            base.AwakeFromNib();
        }

        void HandleIpAddressNewChanged(object sender, EventArgs e)
        {
            // The address is read from the manager's IpAddressNew property, not from the event
            // arguments.
            IpAddressInfo ipAddressInfo = _vpnClientManager.IpAddressNew;
            textFieldAssignedIPAddress.StringValue = ipAddressInfo.IpAddress;
        }
        
        void HandleEnteredStateDisconnected(object sender, EventArgs e)
        {
            // Disconnecting resets the address text and disables the change-IP button, and
            // HandleEnteredStateConnected enables it again, so the button follows the connection
            // state.
            textFieldAssignedIPAddress.StringValue = Resources.NotConnected;
            buttonChangeIP.Enabled = false;            
        }
        
        void HandleEnteredStateConnected(object sender, EventArgs e)
        {
            buttonChangeIP.Enabled = true;
        }
        
        void HandleWaitingForReconnectStarted(object sender, EventArgs e)
        {
            try
            {
                ServiceLocator.Dispatcher.Invoke(
                    () => 
                    {
                        buttonChangeIP.Enabled = false;
                        checkBoxSchedule.Enabled = false;
                        _textFieldMinutes.Enabled = false;
                        _stepperMinutes.Enabled = false;
                        _textFieldSeconds.Enabled = false;
                        _stepperSeconds.Enabled = false;
                    });
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }

        #endregion

        public ViewIPAddressSettings View {
            get { return (ViewIPAddressSettings)base.View; }
        }
        
        public void VerifyIPAddress()
        {
            // Does nothing when no checker is selected. The selected item's title is what gets
            // opened; any exception from opening it appears in a modal critical alert with the
            // full exception text, which blocks until the user dismisses it.
            if (popupButtonAddressCheckers.SelectedCell != null)
            {
                string ipChecker = popupButtonAddressCheckers.SelectedCell.Title;
                try
                {
                    ServiceLocator.EnvironmentManager.OpenLink(ipChecker);
                }
                catch (Exception exception)
                {
                    NSAlert alert = new NSAlert ();
                    alert.MessageText = "Error While Checking IP";
                    alert.InformativeText = exception.ToString();
                    alert.AlertStyle = NSAlertStyle.Critical;

                    alert.RunModal();
                }
            }
        }

        #region New IP Country Display

        public void SetNewIPCountry (
            string strIP, 
            string strCountry,
            string strCountryCode
            )
        {
            textFieldAssignedIPAddress.StringValue = strIP;
        }

        #endregion

        #region TextField and Stepper

        /// <summary>
        /// Normalises the minutes text after each edit. Empty text becomes 0 and raises seconds to
        /// the minimum if the seconds stepper is below it; more than four characters becomes 9999.
        /// Otherwise non-digits are dropped, so "1a2" becomes "12" and "ab" becomes "0". One
        /// leading zero is then removed, so "05" becomes "5".
        /// </summary>
        void HandleTextFieldMinutesValueChanged(object sender, EventArgs e)
        {
            string s = _textFieldMinutes.StringValue;
            if (s.Length == 0)
            {
                _textFieldMinutes.IntegerValue = 0;
                if (_stepperSeconds.IntegerValue < QUALAREN.Constants.MIN_IP_CYCLE_PERIOD)
                    SetSeconds(QUALAREN.Constants.MIN_IP_CYCLE_PERIOD);
            }
            else if (s.Length > 4)
            {
                _textFieldMinutes.IntegerValue = 9999;
            }
            else
            {
                if (!s.All(char.IsDigit))
                {
                    string digitsOnly = new string(s.Where(char.IsDigit).ToArray());
                    if (digitsOnly.Length == 0)
                        digitsOnly = "0";
                    _textFieldMinutes.StringValue = digitsOnly;
                }
            }
            // strip out any leading zeros
            if (_textFieldMinutes.StringValue.Length != 1&& _textFieldMinutes.StringValue[0] == '0')
                _textFieldMinutes.StringValue = _textFieldMinutes.StringValue.Substring(1);

            // Checked after cleanup, so typed text such as "0" or "00" also triggers the
            // minimum-seconds rule; the minutes stepper is synced last because
            // UpdatePersistedIpCycle reads the steppers.
            if (_textFieldMinutes.IntValue == 0 && _textFieldSeconds.IntValue < QUALAREN.Constants.MIN_IP_CYCLE_PERIOD)
                SetSeconds(QUALAREN.Constants.MIN_IP_CYCLE_PERIOD);
            _stepperMinutes.StringValue = _textFieldMinutes.StringValue;
            UpdatePersistedIpCycle();
        }
        
        /// <summary>
        /// Keeps the seconds field and stepper equal. Values outside 0–59 throw
        /// ArgumentOutOfRangeException instead of being clamped, so a caller must pass a value
        /// already in range.
        /// </summary>
        void SetSeconds (int seconds)
        {
            if (seconds < 0 || seconds > 59)
                throw new ArgumentOutOfRangeException("seconds out of range 0-59: " + seconds);
            _textFieldSeconds.IntegerValue = seconds;
            _stepperSeconds.IntegerValue = seconds;            
        }
        
        /// <summary>
        /// Uses the same normalisation as the minutes handler with a two-character limit. Empty
        /// text or text with no digits becomes the minimum when minutes are zero and 0 otherwise,
        /// and three or more characters becomes 59. For example, with zero minutes a typed value
        /// below the minimum is raised to the minimum by the final check.
        /// </summary>
        void HandleTextFieldSecondsValueChanged(object sender, EventArgs e)
        {
            string s = _textFieldSeconds.StringValue;
            if (s.Length == 0)
            {
                if (_textFieldMinutes.IntegerValue == 0)
                    _textFieldSeconds.IntegerValue = QUALAREN.Constants.MIN_IP_CYCLE_PERIOD;
                else
                    _textFieldSeconds.IntegerValue = 0;
            }
            else if (s.Length > 2)
            {
                _textFieldSeconds.IntegerValue = 59;
            }
            else
            {
                if (!s.All(char.IsDigit))
                {
                    string digitsOnly = new string(s.Where(char.IsDigit).ToArray());
                    if (digitsOnly.Length == 0)
                    {
                        if (_textFieldMinutes.IntegerValue == 0)
                            digitsOnly = QUALAREN.Constants.MIN_IP_CYCLE_PERIOD.ToString();
                        else 
                            digitsOnly = "0";
                    }
                    _textFieldSeconds.StringValue = digitsOnly;
                }
            }
            // strip out any leading zeros
            if (_textFieldSeconds.StringValue.Length != 1 && _textFieldSeconds.StringValue[0] == '0')
                _textFieldSeconds.StringValue = _textFieldSeconds.StringValue.Substring(1);

            if (_textFieldMinutes.IntegerValue == 0 && _textFieldSeconds.IntegerValue < QUALAREN.Constants.MIN_IP_CYCLE_PERIOD)
                _textFieldSeconds.IntegerValue = QUALAREN.Constants.MIN_IP_CYCLE_PERIOD;
            // The stepper is copied from the field only after the minimum is applied, so the
            // stored total includes that correction.
            _stepperSeconds.StringValue = _textFieldSeconds.StringValue;
            UpdatePersistedIpCycle();
        }
        
        /// <summary>
        /// The total in seconds comes from the steppers, not the text fields: 2 minutes and 30
        /// seconds stores 150, and 9999 minutes and 59 seconds stores 599999.
        /// </summary>
        void UpdatePersistedIpCycle()
        {
            _settingsProvider.IpCycle = (_stepperMinutes.IntValue * 60) + (_stepperSeconds.IntValue);
        }

        #endregion

        #region EventHandlers - Cocoa User Interface
        
        [Export ("buttonClickedVerifyIPAddress:")]
        void buttonClickedVerifyIPAddress (NSButton sender)
        {
            VerifyIPAddress();
        }
        
        [Export ("buttonClickedChangeIP:")]
        void buttonClickedChangeIP (NSObject sender)
        {
            try
            {
                // A reconnect is how this view obtains a new address; failures go to the shared
                // exception manager instead of escaping the Cocoa action.
                _vpnClientManager.Reconnect();
            }
            catch (Exception exc)
            {
                ServiceLocator.ExceptionManager.Handle(exc);
            }
        }
        
        /// <summary>
        /// Stores the checkbox state first and then toggles the time controls. When scheduling is
        /// turned on with a stored period of zero, the controls are reset to 10 minutes and 0
        /// seconds and 600 is stored before the manager is told to enable scheduled changes.
        /// </summary>
        [Export("checkBoxClickedSchedule:")]
        void checkBoxClickedSchedule(NSObject sender)
        {            
            bool state = checkBoxSchedule.State == NSCellStateValue.On;
            
            _settingsProvider.IsIpCycleEnabled = state;

            EnableTimeControls(state);

            if (state)
            {
                if (_settingsProvider.IpCycle == 0)
                {
                    _textFieldMinutes.IntegerValue = 10;
                    _stepperMinutes.IntegerValue = 10;
                    _textFieldSeconds.IntegerValue = 0;
                    _stepperSeconds.IntegerValue = 0;
                    UpdatePersistedIpCycle();
                }
                _vpnClientManager.IPAddressChangeEnable();
            }
            else
            {
                _vpnClientManager.IPAddressChangeDisable();
            }
        }
        
        /// <summary>
        /// The minutes and seconds controls are enabled or disabled together.
        /// </summary>
        void EnableTimeControls(bool enable)
        {
            _textFieldMinutes.Enabled = enable;
            _stepperMinutes.Enabled = enable;
            _textFieldSeconds.Enabled = enable;
            _stepperSeconds.Enabled = enable;
        }
        
        /// <summary>
        /// The sender is cast to NSStepper. With zero minutes, both seconds controls are lifted to
        /// the minimum before the minutes text is copied from the stepper and the total is stored.
        /// </summary>
        [Export ("StepperMinutesChanged:")]
        void StepperMinutesChanged (NSObject sender)
        {
            NSStepper stepper = sender as NSStepper;
            if (stepper.IntegerValue == 0 && _stepperSeconds.IntegerValue < QUALAREN.Constants.MIN_IP_CYCLE_PERIOD)
            {
                _stepperSeconds.IntegerValue = QUALAREN.Constants.MIN_IP_CYCLE_PERIOD;
                _textFieldSeconds.IntegerValue = QUALAREN.Constants.MIN_IP_CYCLE_PERIOD;
            }
            _textFieldMinutes.StringValue = stepper.StringValue;
            UpdatePersistedIpCycle();
        }

        /// <summary>
        /// This stepper corrects its own value: with zero minutes, a step below the minimum is
        /// pushed back up to it, and then the seconds text mirrors the stepper.
        /// </summary>
        [Export ("StepperSecondsChanged:")]
        void StepperSecondsChanged (NSObject sender)
        {
            NSStepper stepper = sender as NSStepper;
            if (_textFieldMinutes.IntegerValue == 0 && stepper.IntegerValue < QUALAREN.Constants.MIN_IP_CYCLE_PERIOD)
            {
                stepper.IntegerValue = QUALAREN.Constants.MIN_IP_CYCLE_PERIOD;
            }
            _textFieldSeconds.StringValue = stepper.StringValue;
            UpdatePersistedIpCycle();
        }

        #endregion

        #region Outlets

        /// <summary>
        /// The steppers hold the values that get stored; the handlers above keep the text fields
        /// equal to them.
        /// </summary>
        [Outlet]
        NSStepper _stepperMinutes { get; set; }

        [Outlet]
        NSStepper _stepperSeconds { get; set; }

        [Outlet]
        NSTextField _textFieldMinutes { get; set; }

        [Outlet]
        NSTextField _textFieldSeconds { get; set; }

        [Outlet]
        NSButton buttonChangeIP { get; set; }

        [Outlet]
        NSButton buttonSave { get; set; }

        [Outlet]
        NSButton checkBoxSchedule { get; set; }

        [Outlet]
        NSImageView ImageIPAddressCheckDescription { get; set; }

        [Outlet]
        NSImageView ImageScheduleIPAddressChangeDescription { get; set; }

        [Outlet]
        NSPopUpButton popupButtonAddressCheckers { get; set; }

        [Outlet]
        NSPopUpButton popupButtonTime { get; set; }

        [Outlet]
        NSTextField textFieldAssignedIPAddress { get; set; }

        /// <summary>
        /// Disposes each connected outlet and clears the property, so a second call finds them null
        /// and does nothing.
        /// </summary>
        void ReleaseDesignerOutlets()
        {
            if (ImageIPAddressCheckDescription != null)
            {
                ImageIPAddressCheckDescription.Dispose();
                ImageIPAddressCheckDescription = null;
            }

            if (_stepperMinutes != null)
            {
                _stepperMinutes.Dispose();
                _stepperMinutes = null;
            }

            if (_stepperSeconds != null)
            {
                _stepperSeconds.Dispose();
                _stepperSeconds = null;
            }

            if (_textFieldMinutes != null)
            {
                _textFieldMinutes.Dispose();
                _textFieldMinutes = null;
            }

            if (_textFieldSeconds != null)
            {
                _textFieldSeconds.Dispose();
                _textFieldSeconds = null;
            }

            if (buttonChangeIP != null)
            {
                buttonChangeIP.Dispose();
                buttonChangeIP = null;
            }

            if (buttonSave != null)
            {
                buttonSave.Dispose();
                buttonSave = null;
            }

            if (checkBoxSchedule != null)
            {
                checkBoxSchedule.Dispose();
                checkBoxSchedule = null;
            }

            if (ImageScheduleIPAddressChangeDescription != null)
            {
                ImageScheduleIPAddressChangeDescription.Dispose();
                ImageScheduleIPAddressChangeDescription = null;
            }

            if (popupButtonAddressCheckers != null)
            {
                popupButtonAddressCheckers.Dispose();
                popupButtonAddressCheckers = null;
            }

            if (popupButtonTime != null)
            {
                popupButtonTime.Dispose();
                popupButtonTime = null;
            }

            if (textFieldAssignedIPAddress != null)
            {
                textFieldAssignedIPAddress.Dispose();
                textFieldAssignedIPAddress = null;
            }
        }

        #endregion
                        
    }
}
