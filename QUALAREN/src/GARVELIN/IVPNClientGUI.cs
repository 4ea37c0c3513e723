/*
 * Declares what the window layer must offer the rest of the program: message boxes and balloon
 * notices, IP and country display, field focus and form closing, connect and test button state,
 * and diagnostics controls. Inside this namespace, DialogResult, MessageBoxButtons and
 * MessageBoxIcon bind to the enums declared here.
 */
namespace GARVELIN
{
    public interface IVPNClientGUI
    {
        void FrontEvent();

        void ShowBalloon(string text, bool bError);
        DialogResult ShowMessageBox(string message, string title);
        DialogResult ShowMessageBox(string message, string title, MessageBoxButtons button);
        DialogResult ShowMessageBox(string message, string title, MessageBoxButtons button, MessageBoxIcon icon);
        /// <summary>
        /// Unlike the ShowMessageBox overloads, this returns nothing, so callers get no
        /// DialogResult back.
        /// </summary>
        void BeginShowMessageBox(string message, string title, MessageBoxButtons button, MessageBoxIcon icon);

        void SetMinimizeAfterConnect(bool minimize);

        void SetInterfaceIP(string ip);
        void SetNewIPCountry(string ip, string country, string countryCode, string serverTitle, string flagIconCode);
        void SetOriginalIPCountry(string strIP, string strCountry, string strCountryCode);

        void FocusUsername();
        void FocusPassword();
        void SetHardClose(bool set);
        void CloseForm();
        void UpdateProtocol();
        void UpdateLoginID();
        void UpdateLoginKey();
        
        DialogResult AskUserDisconnect();
        DialogResult AskUserDisconnectReconnect();

        DialogResult ShowLoginDialog();

        void FreezeViewDisconnected();
        void EnableConnectButton(bool enable);
        /// <summary>
        /// The default of true is applied at each call site that omits the argument.
        /// </summary>
        void BeginAuthentication(bool autoAuthenticate = true);

        void EnableTestButtons(bool enable);
        void RenameTestButtons(bool verifying);
        void ShowThrobber(bool show);

        void EnableDiagnosticsButton(bool enable);
        void SetDiagnosticsButtonText(string text);
        void UpdateDisconnectedWaitingStateLabel(string text);
        void ShowScheduledIPAddressChangeWarning(bool show);
    }
}
