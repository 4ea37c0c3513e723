using System;
using System.Timers;

namespace QUALAREN
{
    // Summary:
    //     Represents a time gated event that raises a System.Timers.Timer.Elapsed
    //     event at a set interval.
    public class DispatcherTimer : Timer
    {
        /// <summary>
        /// The base Elapsed is handled on a thread-pool thread; it is forwarded to the new Elapsed,
        /// which hides it.
        /// </summary>
        public DispatcherTimer() : base()
        {
            base.Elapsed += (sender, e) => OnElapsed(e);
        }

        //
        // Summary:
        //     Occurs when the Interval has elapsed.
        public new event EventHandler<ElapsedEventArgs> Elapsed;

        //
        // Summary:
        //     Raises the System.Timers.Timer.Elapsed event.
        //
        // Parameters:
        //   args:
        //     An ElapsedEventArgs that contains the event data.
        protected virtual void OnElapsed(ElapsedEventArgs args)
        {
            if (Elapsed != null)
            {
                // Invoke blocks the timer thread until handlers finish on the dispatcher thread,
                // so slow handlers delay later ticks.
                ServiceLocator.Dispatcher.Invoke(() => { var handler = Elapsed; if (handler != null) handler(this, args); });
            }
        }
    }
}
