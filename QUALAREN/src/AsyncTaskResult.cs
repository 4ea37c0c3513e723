/*
 * Carries the outcome of an asynchronous operation as a value plus an optional exception, both
 * fixed at construction.
 */
using System;
using System.Reflection;
namespace QUALAREN {
    public class AsyncTaskResult<T> {
        private readonly Exception _error;

        private readonly T _value;

        public AsyncTaskResult(T value, Exception error)
        {
            _value = value;
            _error = error;
        }

        public Exception Error
        {
            get { return _error; }
        }

        public T Value
        {
            get
            {
                // Any stored error makes reading Value throw with the error wrapped inside, so
                // callers should check Error first.
                if (_error != null)
                    throw new TargetInvocationException(_error);

                return _value;
            }
        }
    }
}
