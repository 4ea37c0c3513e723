// Stand-in for Unity's interception extension (Microsoft.Practices.Unity.InterceptionExtension), which no
// package registry serves: only the interfaces and delegates that ELDERIA's LogerInterceptionBehavior and
// QUALAREN's PluginBehavior name, with the members they call. Nothing here intercepts calls by itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace Microsoft.Practices.Unity.InterceptionExtension
{
    public delegate IMethodReturn InvokeInterceptionBehaviorDelegate(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

    public delegate InvokeInterceptionBehaviorDelegate GetNextInterceptionBehaviorDelegate();

    public interface IInterceptionBehavior
    {
        IEnumerable<Type> GetRequiredInterfaces();

        IMethodReturn Invoke(IMethodInvocation input, GetNextInterceptionBehaviorDelegate getNext);

        bool WillExecute { get; }
    }

    public interface IMethodInvocation
    {
        MethodBase MethodBase { get; }

        IList Arguments { get; }

        IMethodReturn CreateMethodReturn(object returnValue);
    }

    public interface IMethodReturn
    {
        Exception Exception { get; }
    }
}
