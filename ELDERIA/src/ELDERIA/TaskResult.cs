using System;

namespace ELDERIA
{
    /// <summary>
    /// The outcome of an asynchronous load: its result (may be null on failure), whether it
    /// succeeded, and the exception of the last failure if any.
    /// </summary>
    public class TaskResult<T>
    {
        public TaskResult(T result, bool isSuccess, Exception exception)
        {
            Result = result;
            IsSuccess = isSuccess;
            Exception = exception;
        }

        public T Result { get; private set; }
        public bool IsSuccess { get; private set; }
        public Exception Exception { get; private set; }
    }
}
