/*
 * Unity interception behavior that lets a data loader fall back to a default one. Each intercepted
 * call runs the rest of the pipeline first; if that returns a PluginException, the exception is
 * reported, the same method is invoked by reflection on the default loader with the same
 * arguments, and that value replaces the failed return. Other exceptions and normal results pass
 * through unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using QUALAREN.DataAccess;
using Microsoft.Practices.Unity.InterceptionExtension;

namespace QUALAREN.Plugins
{
    class PluginBehavior : IInterceptionBehavior
    {
        private readonly IDataLoader _defaultDataLoader;

        public PluginBehavior(IDataLoader defaultDataLoader)
        {
            _defaultDataLoader = defaultDataLoader;
        }

        #region IInterceptionBehavior Members

        IEnumerable<System.Type> IInterceptionBehavior.GetRequiredInterfaces()
        {
            // Adds no extra interfaces to the proxy.
            return new System.Type[] { };
        }

        bool IInterceptionBehavior.WillExecute
        {
            get { return true; }
        }

        IMethodReturn IInterceptionBehavior.Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext)
        {
            IMethodReturn retVal = null;

            retVal = getNext()(input, getNext);

            // The is test also matches subclasses of PluginException. If the default loader itself
            // throws, reflection wraps the error in TargetInvocationException, which propagates
            // out of Invoke and is not returned.
            if (retVal.Exception is PluginException)
            {
                // Handle exception
                ServiceLocator.ExceptionManager.Handle(retVal.Exception, false);

                // Invoke default
                retVal = input.CreateMethodReturn(input.MethodBase.Invoke(_defaultDataLoader, input.Arguments.Cast<object>().ToArray()));
            }

            return retVal;
        }



        #endregion
    }
}
