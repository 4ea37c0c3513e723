using System;

namespace Nornevik.IXRIRA.ProVpn.UI.SpecificControllers
{
    /// <summary>
    /// Carries the time elapsed since a timer was started to TimeElapsedChanged subscribers; the
    /// value is fixed at construction and can only be read.
    /// </summary>
    public class TimeElapsedChangedEventArgs : EventArgs
    {
        #region Fields

        private readonly TimeSpan _timeElapsed;

        #endregion

        #region Constructors

        public TimeElapsedChangedEventArgs(TimeSpan timeElapsed)
        {
            _timeElapsed = timeElapsed;
        }

        #endregion

        #region Properties

        public TimeSpan TimeElapsed { get { return _timeElapsed; } }

        #endregion
    }
}
