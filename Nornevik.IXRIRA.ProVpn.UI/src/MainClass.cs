/*
 * Starts the macOS application: it initialises Cocoa, registers shared services with
 * ServiceLocator and hooks unhandled exceptions. It then enters the Cocoa main loop, which does
 * not return until the application quits.
 */
namespace Nornevik.IXRIRA.ProVpn.UI
{
    using System;
    using MonoMac.AppKit;
    using MonoMac.Foundation;
    using ELDERIA;
    using Nornevik.IXRIRA.ProVpn.Engine;
    using Nornevik.OSX.IXRIRA.ProVpn.Engine;
    using Nornevik.OSX.Util.Network;
    using QUALAREN;

    class MainClass
    {
        /// <summary>
        ///  Main method
        /// </summary>
        /// <param name="args">command line args</param>
        static void Main(string[] args)
        {
            LogConfigure();

            NSApplication.Init();

            // Must run before NSApplication.Main, because the AppDelegate created by the main loop
            // uses ServiceLocator services such as MessageService in its constructor.
            RegisterTypes();
            AppDomain.CurrentDomain.UnhandledException += HandleUnhandledException;

            NSApplication.Main(args);
        }

        private static void RegisterTypes()
        {
            ServiceLocator.ApplicationInfoSet(new ApplicationInfo());
            // register in this order: Dispatcher - clientlogger - exceptionManager - all the others
            ServiceLocator.DispatcherSet(new Dispatcher());

            ServiceLocator.EnvironmentManagerSet(new EnvironmentManager());
            ServiceLocator.ClientLoggerSet(new ClientLogger());
            ServiceLocator.ExceptionManagerSet(new ExceptionManager());
            ServiceLocator.MessageServiceSet(new MessageService());
        }

        private static void LogConfigure()
        {
        }

        private static void HandleUnhandledException(Object sender, UnhandledExceptionEventArgs args)
        {
            // The exception text is written to the client log first, then the exception is passed
            // to the exception manager.
            ServiceLocator.ClientLogger.WriteLine(args.ExceptionObject.ToString());

            ServiceLocator.ExceptionManager.Handle(args.ExceptionObject);
        }
    }
}
