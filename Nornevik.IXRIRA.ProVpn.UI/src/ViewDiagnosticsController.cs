/*
 * Drives the diagnostics screen. It reflects the VPN engine's connection state and the diagnostics
 * run lifecycle in one button, two labels and a progress indicator. It also mirrors the shared
 * client log into a text view and copies the log file to a location the user picks. Engine events
 * reach handlers subscribed in the injection constructor. The log subscription and the initial
 * idle state are set up in AwakeFromNib, once the outlets exist. The button title also serves as
 * state: it reads Diagnostics when idle and Cancel while a run is active.
 */
using System;
using Unity;
using MonoMac.Foundation;
using MonoMac.AppKit;
using QUALAREN;
using ELDERIA;
using Nornevik.IXRIRA.ProVpn.UI.Navigation;
using UTIL = ELDERIA;
using Nornevik.IXRIRA.ProVpn.UI.Properties;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    [Register("ViewDiagnosticsController")]
    public partial class ViewDiagnosticsController : ViewController
    {
        #region -- Fields declaration -------------------------------

        /// <summary>
        /// Source of both the diagnostics events and the connection-state events. Only the
        /// injection constructor assigns it.
        /// </summary>
        private readonly IVpnClientEngine _vpnClientEngine;

        #endregion

        #region -- Life cycle interface -----------------------------

        public ViewDiagnosticsController(IntPtr handle)
			: base (handle)
        { }

		[Export ("initWithCoder:")]
		public ViewDiagnosticsController(NSCoder coder)
			: base (coder)
        { }

		/// <summary>
		/// The Unity container uses this constructor and supplies the engine. The base call names
		/// the nib to load from the main bundle. The five diagnostics handlers track the run
		/// lifecycle, and the four state handlers decide whether a run may be started.
		/// </summary>
		[InjectionConstructor]
		public ViewDiagnosticsController(
            IVpnClientEngine vpnClientEngine)
            : base("ViewDiagnostics", NSBundle.MainBundle)
        {
            _vpnClientEngine = vpnClientEngine;
            _vpnClientEngine.EnvironmentDiagnosticsService.DiagnosticsStarted += EnvironmentDiagnosticsService_DiagnosticsStarted;
            _vpnClientEngine.EnvironmentDiagnosticsService.DiagnosticsStoppingStarted += EnvironmentDiagnosticsService_DiagnosticsStoppingStarted;
            _vpnClientEngine.EnvironmentDiagnosticsService.DiagnosticsCompleted += EnvironmentDiagnosticsService_DiagnosticsCompleted;
            _vpnClientEngine.EnvironmentDiagnosticsService.UpdateProgress += EnvironmentDiagnosticsService_UpdateProgress;
            _vpnClientEngine.EnvironmentDiagnosticsService.LogMessage += EnvironmentDiagnosticsService_LogMessage;

            // A run may start only in the Disconnected and LoadingFailed states. Entering either
            // state enables the button, and leaving either disables it.
            _vpnClientEngine.StateTransitionNotifier.DisconnectedStateEntered += StateTransitionNotifier_DisconnectedStateEntered;
            _vpnClientEngine.StateTransitionNotifier.DisconnectedStateExited += StateTransitionNotifier_DisconnectedStateExited;
            _vpnClientEngine.StateTransitionNotifier.LoadingFailedStateEntered += StateTransitionNotifier_LoadingFailedStateEntered;
            _vpnClientEngine.StateTransitionNotifier.LoadingFailedStateExited += StateTransitionNotifier_LoadingFailedStateExited;
        }
        #endregion

        #region -- Properties ---------------------------------------

        /// <summary>
        /// Hides the base View with a typed version. The cast throws InvalidCastException if the
        /// loaded view is not a ViewDiagnostics.
        /// </summary>
        new public ViewDiagnostics View { get { return (ViewDiagnostics)base.View; } }

        #endregion


        #region -- Overriden methods 

        public override void AwakeFromNib()
        {
            base.AwakeFromNib();
            
            // The indicator starts hidden and is shown only while a run is active.
            CocoaHelper.Hide(ProgressIndicator, this);
            
            // Keeps the scrollbars permanently visible around the log text.
            textViewLog.EnclosingScrollView.AutohidesScrollers = false;
            // Fills the view with the log as it already stands. Later changes arrive through
            // HandleLogChanged.
            ReportUpdate();

            // The handler writes to the textViewLog outlet, which is connected by the time
            // AwakeFromNib runs.
            ServiceLocator.ClientLogger.LogChanged += HandleLogChanged;

            // Sets the idle state, with the Diagnostics title and an enabled button. The click
            // handler relies on that title to choose run.
            StateSetDiagnosticsNotRunning();
        }

        public override void LoadView()
        {
            base.LoadView();
        }

        #endregion


        #region -- Event handler

        private void StateTransitionNotifier_DisconnectedStateEntered(object sender, EventArgs e)
        {
            try
            {
                DiagnosticsEnabledSet(true);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void StateTransitionNotifier_DisconnectedStateExited(object sender, EventArgs e)
        {
            try
            {
                DiagnosticsEnabledSet(false);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void StateTransitionNotifier_LoadingFailedStateEntered(object sender, EventArgs e)
        {
            try
            {
                DiagnosticsEnabledSet(true);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        private void StateTransitionNotifier_LoadingFailedStateExited(object sender, EventArgs e)
        {
            try
            {
                DiagnosticsEnabledSet(false);
            }
            catch (Exception ex)
            {
                ServiceLocator.ExceptionManager.Handle(ex);
            }
        }

        /// <summary>
        /// For example, index 2 and count 5 show "Running Diagnostics 2 of 5...". The numbers
        /// appear exactly as the event gives them.
        /// </summary>
        private void EnvironmentDiagnosticsService_UpdateProgress(object sender, QUALAREN.Diagnostics.UpdateProgressEventArgs e)
        {
            try
            {
                var text = string.Format("Running Diagnostics {0} of {1}...", e.DiagnosticIndex, e.DiagnosticsCount);


                DiagnosticsStatusSet(text);
            }
            catch (Exception exp)
            {
                ServiceLocator.ExceptionManager.Handle(exp);
            }
        }


        /// <summary>
        /// Each command and its output go to the log, which the log box shows and Save As copies.
        /// </summary>
        private void EnvironmentDiagnosticsService_LogMessage(object sender, QUALAREN.Diagnostics.LogMessageEventArgs e)
        {
            try
            {
                // Nothing here touches the text view. It is refreshed only through the logger's
                // LogChanged event.
                ServiceLocator.ClientLogger.WriteLine(e.Message);
            }
            catch (Exception exp)
            {
                ServiceLocator.ExceptionManager.Handle(exp);
            }
        }

        /// <summary>
        /// Completion restores the idle state. This clears the status text, hides the indicator,
        /// and re-enables the button that the stopping state disabled.
        /// </summary>
        private void EnvironmentDiagnosticsService_DiagnosticsCompleted(object sender, QUALAREN.Diagnostics.EventDiagnosticsCompletedArgs e)
        {
            try
            {
                StateSetDiagnosticsNotRunning();
            }
            catch (Exception exp)
            {
                ServiceLocator.ExceptionManager.Handle(exp);
            }
        }


        private void EnvironmentDiagnosticsService_DiagnosticsStoppingStarted(object sender, EventArgs e)
        {
            try
            {
                StateSetDiagnosticsStopping();
            }
            catch (Exception exp)
            {
                ServiceLocator.ExceptionManager.Handle(exp);
            }
        }


        private void EnvironmentDiagnosticsService_DiagnosticsStarted(object sender, EventArgs e)
        {
            try
            {
                StateSetDiagnosticsRunning();
            }
            catch (Exception exp)
            {
                ServiceLocator.ExceptionManager.Handle(exp);
            }
        }

        #endregion


        #region -- Private methods ----------------------------------

        private void DiagnosticsStatusSet(
            string text)
        {
            labelDiagnosticsProgressNotification.StringValue = text;
        }


        /// <summary>
        /// Enabling shows the progress label and hides the note, and disabling does the reverse.
        /// One of the two labels is therefore always visible.
        /// </summary>
        private void DiagnosticsEnabledSet(
            bool isEnabled)
        {
            if (isEnabled)
            {
                buttonDiagnostics.Enabled = true;

                LabelDiagnosticsNote.Hidden = true;
                labelDiagnosticsProgressNotification.Hidden = false;
            }
            else
            {
                buttonDiagnostics.Enabled = false;

                LabelDiagnosticsNote.Hidden = false;
                labelDiagnosticsProgressNotification.Hidden = true;
            }
        }
        #endregion


        #region -- Handle ------------------------------------------

        private void HandleLogChanged(object sender, EventArgs e)
        {
            try
            {
                ReportUpdate();
            }
            catch (Exception exp)
            {
                ServiceLocator.ExceptionManager.Handle(exp);
            }

        }


        /// <summary>
        /// Replaces the whole text with the full log each time rather than appending. It then
        /// scrolls to a zero-length range at the end so the newest line is visible.
        /// </summary>
        private void ReportUpdate()
        {
            textViewLog.Value = ServiceLocator.ClientLogger.Log;
            textViewLog.ScrollRangeToVisible(new NSRange(textViewLog.Value.Length, 0));
        }


        /// <summary>
        /// The title set here is what ButtonClickedDiagnostics compares against. It must stay equal
        /// to Resources.Diagnostics for a click to start a run.
        /// </summary>
        private void StateSetDiagnosticsNotRunning()
        {
            CocoaHelper.Hide(ProgressIndicator, this);

            labelDiagnosticsProgressNotification.StringValue = string.Empty;
            buttonDiagnostics.Title = Resources.Diagnostics;

            buttonDiagnostics.Enabled = true;
        }
        #endregion


        /// <summary>
        /// Once the title changes to Cancel, the next click cancels instead of starting a run.
        /// </summary>
        private void StateSetDiagnosticsRunning()
        {
            CocoaHelper.Show(ProgressIndicator, this);

            buttonDiagnostics.Title = Resources.Cancel;
        }


        /// <summary>
        /// Disables the button so cancel cannot be requested again. The title stays Cancel until
        /// completion resets it.
        /// </summary>
        private void StateSetDiagnosticsStopping()
        {
            labelDiagnosticsProgressNotification.StringValue =
                Resources.StoppingDiagnostics;


            buttonDiagnostics.Enabled = false;
        }


        #region -- Event Handlers -----------------------------------

        partial void ButtonClickedDiagnostics(NSObject sender)
        {
            try
            {
                // Any title other than Diagnostics, which in practice means Cancel during a run,
                // leads to a cancel.
                if (buttonDiagnostics.Title == Resources.Diagnostics)
                {
                    // The UI moves to the running state only when the service raises
                    // DiagnosticsStarted, not here.
                    _vpnClientEngine.EnvironmentDiagnosticsService.DiagnosticsRun();
                }
                else
                {
                    _vpnClientEngine.EnvironmentDiagnosticsService.DiagnosticsCancel();
                }
            }
            catch (Exception e)
            {
                ServiceLocator.ExceptionManager.Handle(e);
            }
        }


        async partial void ButtonClickedSaveAs(NSObject sender)
        {
            try
            {
                // Builds a suggested name from a fixed prefix and the txt extension. The exact
                // format comes from Formatter.
                var logFileName = Formatter.FileNameGenerate("IxriraConnectionReport", "txt");

                var result = await CocoaHelper.SaveFileDialogShow(logFileName);
                // If the user cancels the dialog, the command ends without copying anything.
                if (result.IsCancelled)
                    return;

                // Copies the logger's file on disk, not the text shown in the view. A copy failure
                // is caught below and passed to the exception manager.
                await
                    UTIL::FileHelper.FileCopy(
                        ServiceLocator.ClientLogger.LogFilePathGet(),
                        result.FilePath);
            }
            catch (Exception e)
            {
                ServiceLocator.ExceptionManager.Handle(e);
            }
        }

        #endregion
    }
}
