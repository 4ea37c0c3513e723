using System;
using ELDERIA;

namespace QUALAREN
{
    /// <summary>
    /// Static registry of shared services that startup code fills through the Set methods. Each
    /// setter rejects null, but getters return null until their service is set, so readers depend
    /// on registration order. The settings provider is the exception: it is created lazily from the
    /// application's default settings on first access and has no setter.
    /// </summary>
    public static class ServiceLocator
    {
        private static IExceptionManager _exceptionManager;
        private static ELDERIA.IDispatcher _dispatcher;
        private static IMessageService _messageService;

        /// <summary>
        /// Lazy defers reading Settings.Default until SettingsProvider is first used and then
        /// returns the same instance each time.
        /// </summary>
        private static readonly Lazy<ISettingsProvider> _settingsProvider =
            new Lazy<ISettingsProvider>(() => QUALAREN.Properties.Settings.Default);

        private static IClientLogger _clientLogger;
        private static IEnvironmentManager _environmentManager;
        private static IApplicationInfo _applicationInfo;

        public static IExceptionManager ExceptionManager
        {
            get { return _exceptionManager; }
        }

        public static ELDERIA.IDispatcher Dispatcher
        {
            get { return _dispatcher; }
        }

        public static IMessageService MessageService
        {
            get { return _messageService; }
        }

        public static ISettingsProvider SettingsProvider
        {
            get { return _settingsProvider.Value; }
        }

        public static IClientLogger ClientLogger
        {
            get { return _clientLogger; }
        }

        public static IEnvironmentManager EnvironmentManager
        {
            get { return _environmentManager; }
        }

        public static IApplicationInfo ApplicationInfo
        {
            get { return _applicationInfo; }
        }

        /// <summary>
        /// Replacing an already registered instance is allowed. Later reads see the new one.
        /// </summary>
        public static void ExceptionManagerSet(IExceptionManager instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _exceptionManager = instance;
        }

        public static void DispatcherSet(ELDERIA.IDispatcher instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _dispatcher = instance;
        }

        public static void MessageServiceSet(IMessageService instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _messageService = instance;
        }

        public static void ClientLoggerSet(IClientLogger instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _clientLogger = instance;
        }

        public static void EnvironmentManagerSet(IEnvironmentManager instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _environmentManager = instance;
        }

        public static void ApplicationInfoSet(IApplicationInfo instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _applicationInfo = instance;
        }
    }
}
