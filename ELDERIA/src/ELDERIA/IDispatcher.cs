/*
 * Contract for invoking a parameterless action, or one that takes a single object argument.
 */
using System;

namespace ELDERIA
{
    public interface IDispatcher
    {
        void Invoke(Action action);
        void Invoke(Action<object> action, object args);
    }
}
