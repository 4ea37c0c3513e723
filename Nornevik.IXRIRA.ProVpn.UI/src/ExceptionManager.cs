/*
 * Handles an exception passed in as a plain object. It always writes the object to the file debug
 * log first. With extended handling on, which the one-argument overload selects, an
 * engine-internal exception only has its message written to the client log. Any other Exception
 * opens the error report window with an environment report and then quits the app. An object that
 * is not an Exception is only logged.
 */
using System;
using System.Globalization;
using MonoMac.AppKit;
using Nornevik.IXRIRA.ProVpn;
using Nornevik.Util;
using ELDERIA;
using Exception=System.Exception;
using Nornevik.OSX.Util;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public class ExceptionManager : QUALAREN.IExceptionManager
    {
        #region Constructor

        public ExceptionManager()
        {
        }

        #endregion



        #region Methods

        public void Handle(object exceptionObject)
        {
            Handle(exceptionObject, true);
        }

        public void Handle(object exceptionObject, bool extendedHandling)
        {
            // The object is converted with ToString before any check, so exceptionObject must not
            // be null.
            Logger.WriteLine(DebugSink.File, exceptionObject.ToString());

            if (extendedHandling)
            {
                #region Known exceptions: show a message to user

                // This type is tested first, so engine-internal exceptions never reach the
                // report-and-exit branch even though they are Exceptions.
                if (exceptionObject is QUALAREN.Exceptions.EngineInternalException)
                {
                    QUALAREN.Exceptions.EngineException engineInternalException = (QUALAREN.Exceptions.EngineException)exceptionObject;
                    QUALAREN.ServiceLocator.ClientLogger.WriteLine(engineInternalException.Message);
                }

                #endregion

                #region Unknown exceptions: show details with an environment report. Exit VPN client.

                else if (exceptionObject is Exception)
                {
                    CultureInfo systemCulture = CultureInfo.InstalledUICulture;

                    // The report is two blank lines, a header, the installed UI culture's display
                    // name, then the diagnostics manager's environment report.
                    string environmentDetails = Environment.NewLine + Environment.NewLine +
                        "========== Environment report: ==========" + Environment.NewLine +
                        String.Format("System Language: {0}", systemCulture.DisplayName) + Environment.NewLine +
                        QUALAREN.Diagnostics.EnvironmentDiagnosticsManager.Instance.EnvironmentReportGet();

                    Exception exception = (Exception)exceptionObject;

                    ErrorReportWindowController.Show(exception, environmentDetails);
                    // The app quits after the report window is shown.
                    QUALAREN.ServiceLocator.EnvironmentManager.AppExit();
                }

                #endregion
            }
        }

        #endregion
    }
}
