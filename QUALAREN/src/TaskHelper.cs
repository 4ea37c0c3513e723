/*
 * Extension overloads of ContinueWith run a callback after a task finishes, marshalled through
 * ServiceLocator.Dispatcher. Each outcome of the antecedent takes one path. A fault goes to an
 * exception handler through AggregateException.Handle, cancellation is logged as a warning and
 * skips the callback, and success runs the callback. The short overloads supply OnException as the
 * handler and funnel into the three full versions, which each return a fresh task that tracks when
 * the dispatched work finished.
 */
using System;
using System.Threading.Tasks;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using ELDERIA;
namespace QUALAREN {
    public static class TaskHelper {
        public static Task ContinueWith(this Task task, Action continuationAction)
        {
            return ContinueWith(task, continuationAction, OnException);
        }

        public static Task ContinueWith(this Task task, Action<Object> continuationAction, object state)
        {
            return ContinueWith(task, continuationAction, OnException, state);
        }

        /// <summary>
        /// task.Result is read only on the success path, so it does not throw for a faulted or
        /// cancelled task.
        /// </summary>
        public static Task ContinueWith<TResult>(this Task<TResult> task, Action<TResult> onCompleted)
        {
            return ContinueWith(task, () => onCompleted(task.Result));
        }

        /// <summary>
        /// The result task is set from onCompleted when the callback runs. Otherwise the follow-up
        /// TrySetResult completes it with default(TResult), such as 0 for int or null for a
        /// reference type. When the callback has already set it, TrySetResult just returns false.
        /// </summary>
        public static Task<TResult> ContinueWith<TResult>(this Task task, Func<TResult> onCompleted)
        {
            var taskSource = new TaskCompletionSource<TResult>();
            ContinueWith(task, () => taskSource.SetResult(onCompleted()))
                .ContinueWith(t => taskSource.TrySetResult(default(TResult)));
            return taskSource.Task;
        }

        /// <summary>
        /// Same pattern as above, with the antecedent's result passed to onCompleted.
        /// </summary>
        public static Task<TNewResult> ContinueWith<TResult, TNewResult>(this Task<TResult> task, Func<TResult, TNewResult> onCompleted)
        {
            var taskSource = new TaskCompletionSource<TNewResult>();

            ContinueWith(task, (TResult result) => taskSource.SetResult(onCompleted(result)))
                .ContinueWith(t => taskSource.TrySetResult(default(TNewResult)));

            return taskSource.Task;
        }

        public static Task ContinueWith(this Task task, Action onCompleted, Func<Exception, Boolean> onException)
        {
            if (task == null) throw new ArgumentNullException("task");
            if (onCompleted == null) throw new ArgumentNullException("onCompleted");
            if (onException == null) throw new ArgumentNullException("onException");

            var taskSource = new TaskCompletionSource<Object>();

            // The built-in continuation runs on every outcome, including fault and cancellation,
            // and the real work is handed to the dispatcher.
            task.ContinueWith(completedTask =>
            {
                ServiceLocator.Dispatcher.Invoke(new Action(() =>
                {
                    if (completedTask.Exception != null)
                        completedTask.Exception
                            .Handle(onException);
                    else if (completedTask.Status == TaskStatus.Canceled)
                        Logger.WriteLine(DebugSink.Warning, "Task cancelled.");
                    else if (onCompleted != null)
                        onCompleted();

                    // Runs after all three branches, so the returned task completes whether the
                    // antecedent succeeded, faulted or was cancelled, provided Handle and
                    // onCompleted return normally.
                    taskSource.SetResult(null);
                }));
            });

            return taskSource.Task;
        }

        public static Task ContinueWith(this Task task, Action<Object> onCompleted, Func<Exception, Boolean> onException, Object state)
        {
            if (task == null) throw new ArgumentNullException("task");
            if (onCompleted == null) throw new ArgumentNullException("onCompleted");
            if (onException == null) throw new ArgumentNullException("onException");

            var taskSource = new TaskCompletionSource<Object>();

            task.ContinueWith(completedTask =>
            {
                // state travels through Invoke as the delegate argument and reaches onCompleted as
                // args.
                ServiceLocator.Dispatcher.Invoke(new Action<Object>((args) =>
                {
                    if (completedTask.Exception != null)
                        completedTask.Exception
                            .Handle(onException);
                    else if (completedTask.Status == TaskStatus.Canceled)
                        Logger.WriteLine(DebugSink.Warning, "Task cancelled.");
                    else if (onCompleted != null)
                        onCompleted(args);

                    taskSource.SetResult(null);
                }), state);
            });

            return taskSource.Task;
        }

        public static Task ContinueWithTask(this Task task, Func<Object, Task> onCompleted, Object state)
        {
            return ContinueWithTask(task, onCompleted, OnException, state);
        }

        /// <summary>
        /// Unlike the other full overloads, this one completes the returned task only on the
        /// success path. It waits until the task from onCompleted finishes successfully and that
        /// task's own dispatched continuation runs. A null task from onCompleted makes that inner
        /// call throw ArgumentNullException.
        /// </summary>
        public static Task ContinueWithTask(this Task task, Func<Object, Task> onCompleted, Func<Exception, Boolean> onException, Object state)
        {
            if (task == null) throw new ArgumentNullException("task");
            if (onCompleted == null) throw new ArgumentNullException("onCompleted");
            if (onException == null) throw new ArgumentNullException("onException");

            var taskSource = new TaskCompletionSource<Object>();

            task.ContinueWith(completedTask =>
            {
                ServiceLocator.Dispatcher.Invoke(new Action<Object>((args) =>
                {
                    if (completedTask.Exception != null)
                        completedTask.Exception
                            .Handle(onException);
                    else if (completedTask.Status == TaskStatus.Canceled)
                        Logger.WriteLine(DebugSink.Warning, "Task cancelled.");
                    else
                        onCompleted(args).ContinueWith(() => taskSource.SetResult(null));
                }), state);
            });

            return taskSource.Task;
        }

        /// <summary>
        /// Default handler: it forwards each inner exception to ServiceLocator.ExceptionManager and
        /// returns true, so Handle treats the exception as handled and does not rethrow.
        /// </summary>
        private static Boolean OnException(Exception ex)
        {
            ServiceLocator.ExceptionManager.Handle(ex);

            return true;
        }
    }
}
