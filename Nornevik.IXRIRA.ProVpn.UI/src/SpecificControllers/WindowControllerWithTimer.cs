/*
 * Window controller base that, once started, checks the clock on a repeating timer. It raises
 * TimeElapsedChanged with the time since TimerStart whenever the seconds part of that time
 * changes. Subclasses call TimerStart and TimerStop, and any exception in a tick goes to the
 * exception manager.
 */
using System;
using QUALAREN;
using MonoMac.Foundation;
using MonoMac.AppKit;

namespace Nornevik.IXRIRA.ProVpn.UI.SpecificControllers
{
    public class WindowControllerWithTimer : NSWindowController
    {
        #region Fields

        private readonly DispatcherTimer _timer;
        private DateTime _timerStartTime;
        private TimeSpan _timeElapsedPrevious;

        #endregion

        #region Constructors

        // Called when created from unmanaged code
        public WindowControllerWithTimer (IntPtr handle)
            : base (handle)
        {
        }

        // Called when created directly from a XIB file
        [Export ("initWithCoder:")]
        public WindowControllerWithTimer (NSCoder coder)
            : base (coder)
        {
        }

        /// <summary>
        /// Only this constructor creates the timer, so TimerStart and TimerStop rely on an instance
        /// built through it.
        /// </summary>
        public WindowControllerWithTimer (string windowNibName)
            : base (windowNibName)
        {
			_timer = new DispatcherTimer();
			_timer.AutoReset = true;
			_timer.Interval = 200;
			_timer.Elapsed += Timer_Elapsed;
		}
        #endregion
		
		#region Events
		
		public event EventHandler<TimeElapsedChangedEventArgs> TimeElapsedChanged;

		protected virtual void OnTimeElapsedChanged (TimeElapsedChangedEventArgs args)
		{
            var timeElapsedChanged = TimeElapsedChanged;
            if (timeElapsedChanged != null)
            {
				timeElapsedChanged (this, args);
			}
		}
		
		#endregion

        #region Methods

        protected void TimerStart()
        {
			_timerStartTime = DateTime.Now;
			// Resetting to zero means the first tick that reaches one full second raises the
			// event.
			_timeElapsedPrevious = new TimeSpan();
            _timer.Start();
        }

        protected void TimerStop()
        {
            _timer.Stop();
        }

		#endregion

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
			try
			{
				TimeSpan timeElapsedValue = DateTime.Now - _timerStartTime;
				// Compares only the seconds component, so with a 200 interval the event fires
				// about once per change of second, e.g. 0.8s then 1.0s raises it, while 1.0s then
				// 1.2s does not.
				if (_timeElapsedPrevious.Seconds != timeElapsedValue.Seconds)
				{
					_timeElapsedPrevious = timeElapsedValue;
					OnTimeElapsedChanged (new TimeElapsedChangedEventArgs(timeElapsedValue));
				}
			}
			catch (Exception ex)
			{
				ServiceLocator.ExceptionManager.Handle (ex);
			}
		}
    }
}
