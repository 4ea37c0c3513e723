/*
 * Keeps the Http and Socks proxy settings held by an ISettingsProvider in step with a dictionary
 * of ready proxy objects, and hands callers the object for the active proxy type through
 * IProxyServerProvider. The constructor first repairs the stored values (out-of-range ports,
 * half-filled credentials, bad server names) and works out which types are usable. It then builds
 * one entry per usable type plus the None entry. After that, each Http or Socks setter writes
 * through to the provider, revalidates that type's whole stored combination, rebuilds or drops its
 * dictionary entry and raises a change event. The static helpers check server names and turn free
 * text into a port string without touching any instance state.
 */
using QUALAREN.DataAccess;
using QUALAREN.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ELDERIA;
using System.Net.Sockets;

namespace QUALAREN.Managers
{
    /// <summary>
    /// Maps each proxy type to a ready proxy object; a type has an entry only while its stored
    /// settings pass validation, so a missing entry means that type cannot be used. None always has
    /// an entry built in the constructor.
    /// </summary>
    public class ProxyServerManager : IProxyServerService, IProxyServerProvider
    {
        /// <summary>
        /// These limits are public, static and writable, so a change reaches every instance, the
        /// setters' port checks and the static port helper alike; 1 to 65535 is the 16-bit port
        /// range without 0.
        /// </summary>
        public static int PortMin = 1;
        public static int PortMax = 65535;
        /// <summary>
        /// Defaults used only by the constructor's repair step, when a stored port lies outside
        /// PortMin to PortMax.
        /// </summary>
        public static int PortDefaultHttp = 8080;
        public static int PortDefaultSocks = 1080;
        private const string IPADDRESS = "^(([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])\\.){3}([0-9]|[1-9][0-9]|1[0-9]{2}|2[0-4][0-9]|25[0-5])$";
        private const string HOSTNAME = "^(([a-zA-Z0-9]|[a-zA-Z0-9][a-zA-Z0-9\\-]*[a-zA-Z0-9])\\.)*([A-Za-z0-9]|[A-Za-z0-9][A-Za-z0-9\\-]*[A-Za-z0-9])$";

        /// <summary>
        /// Entries are never changed in place: a setter swaps in a new object or removes the key,
        /// so a proxy object obtained earlier from ProxyServerGet keeps the values it was built
        /// with.
        /// </summary>
        private Dictionary<WebProxyType, IProxyServer> _webProxyCollection;
        /// <summary>
        /// Holds every persisted value; all getters read through it, and nothing but the dictionary
        /// is kept in this class.
        /// </summary>
        private ISettingsProvider _settingsProvider;

        /// <summary>
        /// Backing delegates for the events declared further down; each stays null until the first
        /// handler is added and returns to null when the last one is removed.
        /// </summary>
        private EventHandler ProxyTypeChangedEvent;
        /// <summary>
        /// The two validated events use ProxyServerNameValidatedEventHandler so handlers receive
        /// the name check result; the other events use plain EventHandler.
        /// </summary>
        private ProxyServerNameValidatedEventHandler ProxyHttpServerValidatedEvent;
        private EventHandler ProxyHttpServerChangedEvent;
        private EventHandler ProxyHttpPortChangedEvent;
        private EventHandler ProxyHttpUserChangedEvent;
        private EventHandler ProxyHttpPasswordChangedEvent;
        private EventHandler ProxyHttpAuthenticationChangedEvent;
        private ProxyServerNameValidatedEventHandler ProxySocksServerValidatedEvent;
        private EventHandler ProxySocksServerChangedEvent;
        private EventHandler ProxySocksPortChangedEvent;
        private EventHandler ProxySocksUserChangedEvent;
        private EventHandler ProxySocksPasswordChangedEvent;
        private EventHandler ProxySocksAuthenticationChangedEvent;

        /// <summary>
        /// Construction writes to the settings provider (repaired ports, cleared credentials and
        /// names, possibly the proxy type), so building a manager can change persisted settings.
        /// </summary>
        public ProxyServerManager(ISettingsProvider settingsProvider)
        {
            // A null provider is rejected at once, since every getter, every setter and the repair
            // step read through it.
            if (settingsProvider == null)
            {
                throw new ArgumentNullException("settingsProvider");
            }
            // Assigned first because ProxySettingsValidate reads and writes through this field.
            _settingsProvider = settingsProvider;
            // Runs before the dictionary is built because it repairs the stored values (ports,
            // credentials, server names) that the proxy objects below are made from, and may reset
            // the stored proxy type to None.
            WebProxyType webProxyTypeSupported = ProxySettingsValidate();

            _webProxyCollection = new Dictionary<WebProxyType, IProxyServer>();
            // None is always present so the provider lookup for an unconfigured client finds an
            // entry.
            _webProxyCollection.Add(WebProxyType.None, new ProxyServerEmpty());

            // HasFlag treats the result as a bit set: both Http and Socks can be supported at
            // once, and each gets its own entry.
            if (webProxyTypeSupported.HasFlag(WebProxyType.Http))
            {
                // The Http object is built from the values as they stand after the repair, not
                // from what was stored before construction.
                _webProxyCollection.Add(WebProxyType.Http, new ProxyServerHttp(_settingsProvider.ProxyHttpServer,
                                                                      _settingsProvider.ProxyHttpPort,
                                                                      _settingsProvider.ProxyHttpAuthenticationRequired,
                                                                      _settingsProvider.ProxyHttpUser,
                                                                      _settingsProvider.ProxyHttpPassword));
            }

            // A Socks entry can sit beside an Http entry; which one is handed out is decided later
            // by the stored ProxyType at each ProxyServerGet call.
            if (webProxyTypeSupported.HasFlag(WebProxyType.Socks))
            {
                _webProxyCollection.Add(WebProxyType.Socks, new ProxyServerSocks(_settingsProvider.ProxySocksServer,
                                                                      _settingsProvider.ProxySocksPort,
                                                                      _settingsProvider.ProxySocksAuthenticationRequired,
                                                                      _settingsProvider.ProxySocksUser,
                                                                      _settingsProvider.ProxySocksPassword));
            }
        }

        //IProxyServerService
        public WebProxyType ProxyType
        {
            // Read straight from the provider on each call, so a change made to the provider
            // elsewhere shows up here without any event.
            get
            {
                return _settingsProvider.ProxyType;
            }
            set
            {
                // The event fires only on a real change; setting the same type again stays silent.
                if (_settingsProvider.ProxyType != value)
                {
                    // Only the stored type changes; the dictionary is left as is, so choosing a
                    // type whose settings failed validation makes ProxyServerGet return null and
                    // ProxyServerSettingsValidate return false until that type's settings pass
                    // through its setters.
                    _settingsProvider.ProxyType = value;
                    OnProxyTypeChanged(EventArgs.Empty);
                }
            }
        }

        //IProxyServerProvider
        IProxyServer IProxyServerProvider.ProxyServerGet()
        {
            // Explicit interface implementation, so this method is reachable only through an
            // IProxyServerProvider reference, not on a ProxyServerManager variable.
            IProxyServer proxyServer;
            // When the active type has no entry, because its settings failed validation,
            // TryGetValue leaves proxyServer null and null is returned; callers must handle that.
            _webProxyCollection.TryGetValue(this.ProxyType, out proxyServer);
            return proxyServer;
        }


        /// <summary>
        /// Http Proxy
        /// </summary>
        public string ProxyHttpServer
        {
            get
            {
                return _settingsProvider.ProxyHttpServer;
            }
            set
            {
                // Skipped when the name is unchanged, so no validation event is raised and the
                // proxy object is not rebuilt. The port, user and password setters below have no
                // such check and revalidate on every set.
                if (_settingsProvider.ProxyHttpServer != value)
                {
                    // The new value is stored before validation, so an invalid server name is
                    // still persisted; only the proxy entry is dropped.
                    _settingsProvider.ProxyHttpServer = value;
                    // Validation reads every field back from the settings provider rather than
                    // from value, so the check always covers the full stored combination. It also
                    // raises ProxyHttpServerValidated as a side effect.
                    bool proxyHttpSettingsValid = ValidateHttpProxySettings(_settingsProvider.ProxyHttpServer,
                                                                            _settingsProvider.ProxyHttpPort,
                                                                            _settingsProvider.ProxyHttpAuthenticationRequired,
                                                                            _settingsProvider.ProxyHttpUser,
                                                                            _settingsProvider.ProxyHttpPassword);
                    // Order matters here: ProxyHttpServerValidated has already fired inside the
                    // validation call, before the entry is rebuilt, while ProxyHttpServerChanged
                    // fires after it, so only Changed handlers see the new Http object through
                    // ProxyServerGet.
                    UpdateHttpProxy(proxyHttpSettingsValid);
                    OnProxyHttpServerChanged(EventArgs.Empty);
                }
            }
        }

        public int ProxyHttpPort
        {
            get
            {
                return _settingsProvider.ProxyHttpPort;
            }
            set
            {
                // The port is stored unchecked; an out-of-range value removes the Http entry and
                // is repaired only by the next constructor run.
                _settingsProvider.ProxyHttpPort = value;
                bool proxyHttpSettingsValid = ValidateHttpProxySettings(_settingsProvider.ProxyHttpServer,
                                                                        _settingsProvider.ProxyHttpPort,
                                                                        _settingsProvider.ProxyHttpAuthenticationRequired,
                                                                        _settingsProvider.ProxyHttpUser,
                                                                        _settingsProvider.ProxyHttpPassword);
                UpdateHttpProxy(proxyHttpSettingsValid);
                // Fires even when the written value equals the old one, because this setter has no
                // equality check; setting 8080 twice gives two validations, two validated events
                // and two PortChanged events.
                OnProxyHttpPortChanged(EventArgs.Empty);
            }

        }
        public string ProxyHttpUser
        {
            get
            {
                return _settingsProvider.ProxyHttpUser;
            }
            set
            {
                // With authentication required, an empty or null user fails the credential check
                // and drops the Http entry; with it not required, the user is stored but ignored
                // by validation.
                _settingsProvider.ProxyHttpUser = value;
                bool proxyHttpSettingsValid = ValidateHttpProxySettings(_settingsProvider.ProxyHttpServer,
                                                                        _settingsProvider.ProxyHttpPort,
                                                                        _settingsProvider.ProxyHttpAuthenticationRequired,
                                                                        _settingsProvider.ProxyHttpUser,
                                                                        _settingsProvider.ProxyHttpPassword);
                UpdateHttpProxy(proxyHttpSettingsValid);
                OnProxyHttpUserChanged(EventArgs.Empty);
            }
        }
        public string ProxyHttpPassword
        {
            get
            {
                return _settingsProvider.ProxyHttpPassword;
            }
            set
            {
                // When authentication is required both user and password must be non-empty, so
                // clearing the password while the flag is set removes the Http entry.
                _settingsProvider.ProxyHttpPassword = value;
                bool proxyHttpSettingsValid = ValidateHttpProxySettings(_settingsProvider.ProxyHttpServer,
                                                                        _settingsProvider.ProxyHttpPort,
                                                                        _settingsProvider.ProxyHttpAuthenticationRequired,
                                                                        _settingsProvider.ProxyHttpUser,
                                                                        _settingsProvider.ProxyHttpPassword);
                UpdateHttpProxy(proxyHttpSettingsValid);
                OnProxyHttpPasswordChanged(EventArgs.Empty);
            }
        }
        public bool ProxyHttpAuthenticationRequired
        {
            get
            {
                return _settingsProvider.ProxyHttpAuthenticationRequired;
            }
            set
            {
                // The stored settings are revalidated so the proxy object carries the new flag.
                _settingsProvider.ProxyHttpAuthenticationRequired = value;
                bool proxyHttpSettingsValid = ValidateHttpProxySettings(_settingsProvider.ProxyHttpServer,
                                                                        _settingsProvider.ProxyHttpPort,
                                                                        _settingsProvider.ProxyHttpAuthenticationRequired,
                                                                        _settingsProvider.ProxyHttpUser,
                                                                        _settingsProvider.ProxyHttpPassword);
                // Example: turning the flag on while user and password are both empty makes
                // validation return false, so the Http entry is removed although server and port
                // are unchanged.
                UpdateHttpProxy(proxyHttpSettingsValid);
                OnProxyHttpAuthenticationChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Socks Proxy
        /// </summary>
        public string ProxySocksServer
        {
            get
            {
                return _settingsProvider.ProxySocksServer;
            }
            set
            {
                // As for Http, an unchanged name skips storage, validation and both the validated
                // and changed events.
                if (_settingsProvider.ProxySocksServer != value)
                {
                    // The new value is stored before validation, so an invalid name is persisted;
                    // only the Socks entry is dropped.
                    _settingsProvider.ProxySocksServer = value;
                    // Reads every field back from storage so the check covers the full stored
                    // combination, and raises ProxySocksServerValidated as a side effect.
                    bool proxySocksSettingsValid = ValidateSocksProxySettings(_settingsProvider.ProxySocksServer,
                                                                              _settingsProvider.ProxySocksPort,
                                                                              _settingsProvider.ProxySocksAuthenticationRequired,
                                                                              _settingsProvider.ProxySocksUser,
                                                                              _settingsProvider.ProxySocksPassword);
                    UpdateSocksProxy(proxySocksSettingsValid);
                    // ProxySocksServerChanged fires after the entry update, so its handlers see
                    // the rebuilt or removed Socks object.
                    OnProxySocksServerChanged(EventArgs.Empty);
                }
            }
        }

        public int ProxySocksPort
        {
            get
            {
                return _settingsProvider.ProxySocksPort;
            }
            set
            {
                // Stored unchecked; an out-of-range port removes the Socks entry until settings
                // pass validation again.
                _settingsProvider.ProxySocksPort = value;
                bool proxySocksSettingsValid = ValidateSocksProxySettings(_settingsProvider.ProxySocksServer,
                                                                          _settingsProvider.ProxySocksPort,
                                                                          _settingsProvider.ProxySocksAuthenticationRequired,
                                                                          _settingsProvider.ProxySocksUser,
                                                                          _settingsProvider.ProxySocksPassword);
                UpdateSocksProxy(proxySocksSettingsValid);
                // No equality check here, so every set, even to the current port, revalidates and
                // raises ProxySocksPortChanged.
                OnProxySocksPortChanged(EventArgs.Empty);
            }
        }

        public string ProxySocksUser
        {
            get
            {
                return _settingsProvider.ProxySocksUser;
            }
            set
            {
                // With authentication required, an empty user fails the check and drops the Socks
                // entry; otherwise the user is stored and ignored by validation.
                _settingsProvider.ProxySocksUser = value;
                bool proxySocksSettingsValid = ValidateSocksProxySettings(_settingsProvider.ProxySocksServer,
                                                                          _settingsProvider.ProxySocksPort,
                                                                          _settingsProvider.ProxySocksAuthenticationRequired,
                                                                          _settingsProvider.ProxySocksUser,
                                                                          _settingsProvider.ProxySocksPassword);
                UpdateSocksProxy(proxySocksSettingsValid);
                OnProxySocksUserChanged(EventArgs.Empty);
            }
        }
        public string ProxySocksPassword
        {
            get
            {
                return _settingsProvider.ProxySocksPassword;
            }
            set
            {
                // Same credential rule as the user setter: with the flag set, an empty password
                // removes the Socks entry.
                _settingsProvider.ProxySocksPassword = value;
                bool proxySocksSettingsValid = ValidateSocksProxySettings(_settingsProvider.ProxySocksServer,
                                                                          _settingsProvider.ProxySocksPort,
                                                                          _settingsProvider.ProxySocksAuthenticationRequired,
                                                                          _settingsProvider.ProxySocksUser,
                                                                          _settingsProvider.ProxySocksPassword);
                UpdateSocksProxy(proxySocksSettingsValid);
                OnProxySocksPasswordChanged(EventArgs.Empty);
            }
        }


        public bool ProxySocksAuthenticationRequired
        {
            get
            {
                return _settingsProvider.ProxySocksAuthenticationRequired;
            }
            set
            {
                // The stored settings are revalidated so the Socks proxy object carries the new flag.
                _settingsProvider.ProxySocksAuthenticationRequired = value;
                bool proxySocksSettingsValid = ValidateSocksProxySettings(_settingsProvider.ProxySocksServer,
                                                                          _settingsProvider.ProxySocksPort,
                                                                          _settingsProvider.ProxySocksAuthenticationRequired,
                                                                          _settingsProvider.ProxySocksUser,
                                                                          _settingsProvider.ProxySocksPassword);
                // Example: turning the flag off makes any user and password pass, so a Socks entry
                // dropped for empty credentials comes back if name and port are valid.
                UpdateSocksProxy(proxySocksSettingsValid);
                OnProxySocksAuthenticationChanged(EventArgs.Empty);
            }
        }


        /// <summary>
        /// Events
        /// </summary>
        public event EventHandler ProxyTypeChanged
        {
            // Lock-free subscribe: the loop retries the compare-exchange until no other thread has
            // replaced the delegate between the read and the write, so concurrent adds are never
            // lost. Every add and remove accessor below follows this same pattern.
            add
            {
                EventHandler eventHandlerTmp;
                // Snapshot of the current delegate; the loop compares against it to detect a
                // change made by another thread.
                EventHandler eventHandler = this.ProxyTypeChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    // CompareExchange writes the combined delegate only if the field still holds
                    // the snapshot and returns what it found, so the loop ends once the returned
                    // value equals the snapshot that was combined.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxyTypeChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            // Same retry loop as add; removing a handler that was never added leaves the list
            // unchanged.
            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyTypeChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    // Delegate.Remove drops the last matching occurrence, so a handler added twice
                    // must be removed twice.
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxyTypeChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxyTypeChanged(EventArgs args)
        {
            // The field is read twice, so a handler removed on another thread between the check
            // and the call could leave it null at the call. Every On... method below has this same
            // shape.
            if (ProxyTypeChangedEvent != null) ProxyTypeChangedEvent(this, args);
        }

        /// <summary>
        /// Raised each time an Http setter revalidates, carrying only the name check result, even
        /// when the port or credentials are the fields that fail.
        /// </summary>
        public event ProxyServerNameValidatedEventHandler ProxyHttpServerValidated
        {
            add
            {
                ProxyServerNameValidatedEventHandler eventHandlerTmp;
                ProxyServerNameValidatedEventHandler eventHandler = this.ProxyHttpServerValidatedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<ProxyServerNameValidatedEventHandler>(
                        ref this.ProxyHttpServerValidatedEvent,
                        (ProxyServerNameValidatedEventHandler)Delegate.Combine(eventHandlerTmp, value),
                              eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }
            remove
            {
                ProxyServerNameValidatedEventHandler eventHandlerTmp;
                ProxyServerNameValidatedEventHandler eventHandler = this.ProxyHttpServerValidatedEvent;
                
                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<ProxyServerNameValidatedEventHandler>(ref this.ProxyHttpServerValidatedEvent,
                                (ProxyServerNameValidatedEventHandler)Delegate.Remove(eventHandlerTmp, value),
                                     eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        /// <summary>
        /// Only ValidateHttpProxySettings raises this, so setting a server name to its current
        /// value does not fire it.
        /// </summary>
        private void OnProxyHttpServerValidated(ProxyServerNameValidatedArgs args)
        {
            // Handlers run synchronously inside the setter, before the Http dictionary entry is
            // rebuilt or removed.
            if (ProxyHttpServerValidatedEvent != null) ProxyHttpServerValidatedEvent(this, args);
        }

        /// <summary>
        /// Raised only by the ProxyHttpServer setter, and only when the name really changes.
        /// </summary>
        public event EventHandler ProxyHttpServerChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpServerChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxyHttpServerChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpServerChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxyHttpServerChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxyHttpServerChanged(EventArgs args)
        {
            if (ProxyHttpServerChangedEvent != null) ProxyHttpServerChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxyHttpPort set, whether or not the value changed or passed
        /// validation.
        /// </summary>
        public event EventHandler ProxyHttpPortChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpPortChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxyHttpPortChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpPortChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxyHttpPortChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxyHttpPortChanged(EventArgs args)
        {
            if (ProxyHttpPortChangedEvent != null) ProxyHttpPortChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxyHttpUser set, after the Http entry has been rebuilt or removed.
        /// </summary>
        public event EventHandler ProxyHttpUserChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpUserChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxyHttpUserChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpUserChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxyHttpUserChangedEvent,
                        (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxyHttpUserChanged(EventArgs args)
        {
            if (ProxyHttpUserChangedEvent != null) ProxyHttpUserChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxyHttpPassword set, after the Http entry update.
        /// </summary>
        public event EventHandler ProxyHttpPasswordChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpPasswordChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxyHttpPasswordChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpPasswordChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxyHttpPasswordChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxyHttpPasswordChanged(EventArgs args)
        {
            if (ProxyHttpPasswordChangedEvent != null) ProxyHttpPasswordChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxyHttpAuthenticationRequired set, after the Http entry update.
        /// </summary>
        public event EventHandler ProxyHttpAuthenticationChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpAuthenticationChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxyHttpAuthenticationChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxyHttpAuthenticationChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxyHttpAuthenticationChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxyHttpAuthenticationChanged(EventArgs args)
        {
            if (ProxyHttpAuthenticationChangedEvent != null) ProxyHttpAuthenticationChangedEvent(this, args);
        }

        /// <summary>
        /// Raised each time a Socks setter revalidates, carrying only the name check result.
        /// </summary>
        public event ProxyServerNameValidatedEventHandler ProxySocksServerValidated
        {
            add
            {
                ProxyServerNameValidatedEventHandler eventHandlerTmp;
                ProxyServerNameValidatedEventHandler eventHandler = this.ProxySocksServerValidatedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<ProxyServerNameValidatedEventHandler>(
                        ref this.ProxySocksServerValidatedEvent,
                        (ProxyServerNameValidatedEventHandler)Delegate.Combine(eventHandlerTmp, value),
                               eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }
            remove
            {
                ProxyServerNameValidatedEventHandler eventHandlerTmp;
                ProxyServerNameValidatedEventHandler eventHandler = this.ProxySocksServerValidatedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<ProxyServerNameValidatedEventHandler>(ref this.ProxySocksServerValidatedEvent,
                                (ProxyServerNameValidatedEventHandler)Delegate.Remove(eventHandlerTmp, value),
                                    eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        /// <summary>
        /// Runs synchronously within ValidateSocksProxySettings, before UpdateSocksProxy changes
        /// the Socks entry.
        /// </summary>
        private void OnProxySocksServerValidated(ProxyServerNameValidatedArgs args)
        {
            if (ProxySocksServerValidatedEvent != null) ProxySocksServerValidatedEvent(this, args);
        }

        /// <summary>
        /// Raised only by the ProxySocksServer setter, and only when the name really changes.
        /// </summary>
        public event EventHandler ProxySocksServerChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksServerChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxySocksServerChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksServerChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxySocksServerChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxySocksServerChanged(EventArgs args)
        {
            if (ProxySocksServerChangedEvent != null) ProxySocksServerChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxySocksPort set, whether or not the value changed or passed
        /// validation.
        /// </summary>
        public event EventHandler ProxySocksPortChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksPortChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxySocksPortChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksPortChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxySocksPortChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxySocksPortChanged(EventArgs args)
        {
            if (ProxySocksPortChangedEvent != null) ProxySocksPortChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxySocksUser set, after the Socks entry has been rebuilt or removed.
        /// </summary>
        public event EventHandler ProxySocksUserChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksUserChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxySocksUserChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksUserChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxySocksUserChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxySocksUserChanged(EventArgs args)
        {
            if (ProxySocksUserChangedEvent != null) ProxySocksUserChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxySocksPassword set, after the Socks entry update.
        /// </summary>
        public event EventHandler ProxySocksPasswordChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksPasswordChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxySocksPasswordChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksPasswordChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxySocksPasswordChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxySocksPasswordChanged(EventArgs args)
        {
            if (ProxySocksPasswordChangedEvent != null) ProxySocksPasswordChangedEvent(this, args);
        }

        /// <summary>
        /// Raised on every ProxySocksAuthenticationRequired set, after the Socks entry update.
        /// </summary>
        public event EventHandler ProxySocksAuthenticationChanged
        {
            add
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksAuthenticationChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                        ref this.ProxySocksAuthenticationChangedEvent,
                        (EventHandler)Delegate.Combine(eventHandlerTmp, value),
                        eventHandler);
                }
                while (eventHandler != eventHandlerTmp);
            }

            remove
            {
                EventHandler eventHandlerTmp;
                EventHandler eventHandler = this.ProxySocksAuthenticationChangedEvent;

                do
                {
                    eventHandlerTmp = eventHandler;
                    eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(
                         ref this.ProxySocksAuthenticationChangedEvent,
                         (EventHandler)Delegate.Remove(eventHandlerTmp, value),
                         eventHandler);
                }
                while (eventHandler != eventHandlerTmp);

            }
        }
        private void OnProxySocksAuthenticationChanged(EventArgs args)
        {
            if (ProxySocksAuthenticationChangedEvent != null) ProxySocksAuthenticationChangedEvent(this, args);
        }

        /// <summary>
        /// Keeps the dictionary in step with the stored Http settings: a fresh object built from
        /// storage when valid, otherwise no entry, so ProxyServerSettingsValidate reports false
        /// while Http is active.
        /// </summary>
        private void UpdateHttpProxy(bool settingsValid)
        {
            if (settingsValid)
            {
                // The indexer adds the key when it is missing and replaces any old object, so an
                // entry dropped earlier comes back as soon as the settings pass again; the
                // replaced object is left untouched.
                _webProxyCollection[WebProxyType.Http] = new ProxyServerHttp(_settingsProvider.ProxyHttpServer,
                                                                                  _settingsProvider.ProxyHttpPort,
                                                                                  _settingsProvider.ProxyHttpAuthenticationRequired,
                                                                                  _settingsProvider.ProxyHttpUser,
                                                                                  _settingsProvider.ProxyHttpPassword);
            }
            else
            {
                // Setting the entry to null and then removing it leaves the same end state as
                // removing it alone.
                _webProxyCollection[WebProxyType.Http] = null;
                _webProxyCollection.Remove(WebProxyType.Http);
            }
        }
        /// <summary>
        /// Same rule as UpdateHttpProxy, for the Socks entry.
        /// </summary>
        private void UpdateSocksProxy(bool settingsValid)
        {
            if (settingsValid)
            {
                _webProxyCollection[WebProxyType.Socks] = new ProxyServerSocks(_settingsProvider.ProxySocksServer,
                                                                                    _settingsProvider.ProxySocksPort,
                                                                                    _settingsProvider.ProxySocksAuthenticationRequired,
                                                                                    _settingsProvider.ProxySocksUser,
                                                                                    _settingsProvider.ProxySocksPassword);
            }
            else
            {
                _webProxyCollection[WebProxyType.Socks] = null;
                // After the null assignment above the key always exists, so this removal always
                // takes it out.
                _webProxyCollection.Remove(WebProxyType.Socks);
            }
        }

        /// <summary>
        /// Derives the answer from the two strings alone and reads no stored flag, unlike
        /// IsValidServerCredentials.
        /// </summary>
        public static bool IsAuthenticationRequired(string userName, string password)
        {
            // Both values must be non-empty; one empty value gives false, for example a user name
            // with an empty password.
            return (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password));
        }

        /// <summary>
        /// Turns free text into a port string from 1 to 65535. Examples: "" gives "1", "123456"
        /// gives "65535", "8a0" gives "80", "abc" gives "1", "0" gives "1", "070000" gives "65535".
        /// A null argument throws at the Length check.
        /// </summary>
        public static string PortValueValidateAndAdjust(string portValue)
        {
            // Each step below narrows the text so that the int.Parse further down only ever sees
            // one to five digits.
            string returnValue = portValue;

            //do not allow empty port
            if (returnValue.Length == 0)
            {
                returnValue = PortMin.ToString();
            }
            else
            {
                //allow 1-65535
                if (returnValue.Length > 5)//max port 65535 => compare string with 5 digits 
                {
                    // The length is checked before non-digits are filtered, so any text longer
                    // than five characters becomes the maximum: "abcdef", "1a2b3c" and "000080"
                    // all give "65535".
                    returnValue = PortMax.ToString();
                }
                else
                {
                    //only digits
                    if (!returnValue.All(char.IsDigit))
                    {
                        // Non-digits are dropped rather than rejected, so "8a0" becomes "80".
                        string portRepaired = new string(returnValue.Where(char.IsDigit).ToArray());
                        // Filtering can shorten the text but never lengthen it, so at most five
                        // digits remain; with none left the lowest port is used.
                        if (portRepaired.Length == 0)
                        {
                            portRepaired = PortMin.ToString();
                        }
                        returnValue = portRepaired;
                    }
                }
            }

            //remove first zero if exists       
            if (returnValue.Length != 1 && returnValue[0] == '0')
            {
                // Only one leading zero is removed: "007" becomes "07", which parses as 7 and is
                // returned as "07", while "00" becomes "0" and is then raised to "1".
                returnValue = returnValue.Substring(1);
            }


            //adjust port
            int portInteger = int.Parse(returnValue);

            //max    
            if (portInteger > ProxyServerManager.PortMax)
            {
                // At most five digits reach the parse, so int.Parse cannot overflow here; values
                // from 65536 to 99999 are cut to "65535".
                returnValue = ProxyServerManager.PortMax.ToString();
            }
            //min        
            if (portInteger < ProxyServerManager.PortMin)
            {
                // Only a value of 0 can land here, since the text holds digits only; "0" and "00"
                // both give "1".
                returnValue = ProxyServerManager.PortMin.ToString();
            }

            return returnValue;
        }

        /// <summary>
        /// True only when the active type has an entry. None always has one, so a None type always
        /// counts as valid.
        /// </summary>
        public bool ProxyServerSettingsValidate()
        {
            return _webProxyCollection.ContainsKey(this.ProxyType);
        }

        public string GetProxySettingsReport()
        {
            string report = string.Empty;

            // An empty string is returned when the active type has no entry; with None the report
            // holds whatever ProxyServerEmpty.GetReport produces.
            if (ProxyServerSettingsValidate())
            {
                report = "Proxy Settings:" + Environment.NewLine;
                // Direct indexing cannot miss here, because ProxyServerSettingsValidate has just
                // found the key for the same stored type.
                report += _webProxyCollection[this.ProxyType].GetReport();
            }
            return report;
        }

        private void ServerNameSetDefault(ref string serverName)
        {
        }

        /// <summary>
        /// return type of active web proxy. if return None, default value for web provider must be applayed
        /// </summary>
        /// <returns></returns>
        private WebProxyType ProxySettingsValidate()
        {
            // Built as a bit set: each usable type ORs in its flag, so the result is None, Http,
            // Socks or both.
            WebProxyType webProxyTypeSupported = WebProxyType.None;

            // Out-of-range ports fall back to the defaults 8080 for Http and 1080 for Socks.
            if (_settingsProvider.ProxyHttpPort < PortMin || _settingsProvider.ProxyHttpPort > PortMax)
            {
                _settingsProvider.ProxyHttpPort = PortDefaultHttp;
            }
            if (_settingsProvider.ProxySocksPort < PortMin || _settingsProvider.ProxySocksPort > PortMax)
            {
                _settingsProvider.ProxySocksPort = PortDefaultSocks;
            }

            //clear invalid credentials
            if ((_settingsProvider.ProxyHttpUser != string.Empty && _settingsProvider.ProxyHttpPassword == string.Empty) ||
                (_settingsProvider.ProxyHttpUser == string.Empty && _settingsProvider.ProxyHttpPassword != string.Empty))
            {
                // Example: user "admin" with an empty password clears both. The test compares with
                // string.Empty, not IsNullOrEmpty, so a null user beside an empty password is also
                // cleared while two nulls are left alone. The authentication flag is not touched,
                // so a cleared pair with the flag on fails the credential check below.
                _settingsProvider.ProxyHttpUser = string.Empty;
                _settingsProvider.ProxyHttpPassword = string.Empty;
            }
            if ((_settingsProvider.ProxySocksUser != string.Empty && _settingsProvider.ProxySocksPassword == string.Empty) ||
                (_settingsProvider.ProxySocksUser == string.Empty && _settingsProvider.ProxySocksPassword != string.Empty))
            {
                _settingsProvider.ProxySocksUser = string.Empty;
                _settingsProvider.ProxySocksPassword = string.Empty;
            }

            /////////// #### Http Server Settings
            if (IPAddressHostNameValidate(_settingsProvider.ProxyHttpServer) != HostNameValueValidity.Valid)
            {
                // Empty and malformed names alike are written back as an empty string, so a stored
                // null name also ends up empty, and Http is then not supported.
                _settingsProvider.ProxyHttpServer = string.Empty;
            }
            else
            {
                // Ports were already brought into range above, so this branch does not fire after
                // that repair; it would reset the port to 1, not to the default.
                if (IsValidServerPort(_settingsProvider.ProxyHttpPort) == false)
                {
                    _settingsProvider.ProxyHttpPort = ProxyServerManager.PortMin;
                }
                else //valid server and port
                {
                    // Http is supported only when the name, port and credentials all pass; a
                    // failure leaves the stored values as they are.
                    if (IsValidServerCredentials(_settingsProvider.ProxyHttpAuthenticationRequired, _settingsProvider.ProxyHttpUser, _settingsProvider.ProxyHttpPassword))
                    {
                        webProxyTypeSupported |= WebProxyType.Http;
                    }
                }
            }

            /////////// #### Socks Server Settings
            if (IPAddressHostNameValidate(_settingsProvider.ProxySocksServer) != HostNameValueValidity.Valid)
            {
                // After this step the stored Socks name is either a valid name or empty.
                _settingsProvider.ProxySocksServer = string.Empty;
            }
            else
            {
                if (IsValidServerPort(_settingsProvider.ProxySocksPort) == false)
                {
                    _settingsProvider.ProxySocksPort = ProxyServerManager.PortMin;
                }
                else //valid server and port
                {
                    // Socks follows the same order as Http: name, then port, then credentials,
                    // each later check reached only when the earlier one passed.
                    if (IsValidServerCredentials(_settingsProvider.ProxySocksAuthenticationRequired, _settingsProvider.ProxySocksUser, _settingsProvider.ProxySocksPassword))
                    {
                        webProxyTypeSupported |= WebProxyType.Socks;
                    }
                }
            }

            //active proxy type check:
            if (webProxyTypeSupported == WebProxyType.None)
            {
                // The stored type is forced to None only when neither type is usable; if it is
                // Http but only Socks passed, it stays Http with no Http entry, and ProxyServerGet
                // then returns null.
                _settingsProvider.ProxyType = WebProxyType.None;
            }

            return webProxyTypeSupported;
        }

        /// <summary>
        /// Takes the values as arguments, and every caller passes the stored values read back from
        /// the provider; unlike ProxySettingsValidate it repairs and writes nothing, its only side
        /// effect being the event.
        /// </summary>
        private bool ValidateHttpProxySettings(string serverName, int port, bool authenticationRequired, string userName, string password)
        {
            // Every name check raises the validated event, whatever the port or credential result.
            HostNameValueValidity HostNameValueValidity = IPAddressHostNameValidate(serverName);
            OnProxyHttpServerValidated(new ProxyServerNameValidatedArgs(HostNameValueValidity));
            bool isServerValid = (HostNameValueValidity == HostNameValueValidity.Valid);

            bool isPortValid = IsValidServerPort(port);
            // The port and credential checks have no side effects, so the short-circuit only skips
            // work.
            return (isServerValid && isPortValid && IsValidServerCredentials(authenticationRequired, userName, password));
        }

        /// <summary>
        /// Same steps as ValidateHttpProxySettings, raising ProxySocksServerValidated instead.
        /// </summary>
        private bool ValidateSocksProxySettings(string serverName, int port, bool authenticationRequired, string userName, string password)
        {
            HostNameValueValidity HostNameValueValidity = IPAddressHostNameValidate(serverName);
            OnProxySocksServerValidated(new ProxyServerNameValidatedArgs(HostNameValueValidity));
            bool isServerValid = (HostNameValueValidity == HostNameValueValidity.Valid);


            bool isPortValid = IsValidServerPort(port);
            return (isServerValid && isPortValid && IsValidServerCredentials(authenticationRequired, userName, password));
        }

        public static HostNameValueValidity IPAddressHostNameValidate(string inputString)
        {
            HostNameValueValidity HostNameValueValidity = HostNameValueValidity.Valid;
            if (string.IsNullOrEmpty(inputString))
            {
                // Null and empty input give Empty rather than Invalid, a separate result that the
                // validated events carry to their handlers.
                HostNameValueValidity = HostNameValueValidity.Empty;
            }
            else //begin checking validity of server string
            {
                // A new Regex is built from each pattern on every call, and both patterns are
                // tried even when the first already matches.
                Regex ipRegex = new Regex(IPADDRESS);
                bool itMatchIPAddress = ipRegex.IsMatch(inputString);

                Regex hostNameRegex = new Regex(HOSTNAME);
                bool itMatchHostName = hostNameRegex.IsMatch(inputString);

                // The 255-character limit applies to IP and host name matches alike.
                if ((itMatchIPAddress || itMatchHostName) && inputString.Length <= 255)
                {
                    HostNameValueValidity = HostNameValueValidity.Valid;
                }
                else
                {
                    HostNameValueValidity = HostNameValueValidity.Invalid;
                }
            }

            return HostNameValueValidity;
        }

        private bool IsValidServerPort(int port)
        {
            // Both bounds are inclusive: 1 and 65535 pass, 0 and 65536 fail; the static limits are
            // read on each call, so changes to them take effect here at once.
            return (port >= PortMin && port <= PortMax);
        }

        /// <summary>
        /// Shared by the constructor's repair step and the setters' validation, so both apply the
        /// same credential rule.
        /// </summary>
        private bool IsValidServerCredentials(bool authenticationRequired, string userName, string password)
        {
            // When authentication is not required, any user and password pass. When it is
            // required, both must be non-empty.
            return (!authenticationRequired || (authenticationRequired && (!string.IsNullOrEmpty(userName) && !string.IsNullOrEmpty(password))));
        }
    }
}
