/*
 * Base for services that need an IServiceProvider, which is fetched lazily through a getter
 * delegate given at construction.
 */
using System;

namespace QUALAREN.Services
{
    class ServiceBase
    {
        private readonly Func<IServiceProvider> _serviceProviderGetter;
        private IServiceProvider _serviceProvider;

        public ServiceBase(Func<IServiceProvider> serviceProviderGetter)
        {
            if (serviceProviderGetter == null) throw new ArgumentNullException("vpnClientService");

            _serviceProviderGetter = serviceProviderGetter;
        }

        protected IServiceProvider ServiceProvider
        {
            get
            {
                // The getter is called on first access and its result is cached. A null result
                // throws and is not cached, so the next access calls the getter again.
                if (_serviceProvider == null)
                {
                    _serviceProvider = _serviceProviderGetter();

                    if (_serviceProvider == null)
                    {
                        throw new InvalidOperationException("Cannot retrieve instance of IServiceProvider.");
                    }
                }

                return _serviceProvider;
            }
        }
    }
}
