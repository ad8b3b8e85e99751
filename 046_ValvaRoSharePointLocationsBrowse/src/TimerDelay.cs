using System;
using System.Timers;

namespace ValvaRo.SharePointLocationsBrowser
{
    /// <summary>
    /// Timer Delay class
    /// </summary>
    public class TimerDelay : IDisposable
    {
        private System.Timers.Timer timer;
        private int interval;
        private bool disposed;

        /// <summary>
        /// Initializing a instance of TimerDelay
        /// </summary>
        public TimerDelay(int interval)
        {
            this.interval = interval;

            this.timer = new System.Timers.Timer();
            // Elapsed is raised on a thread-pool thread, so DelayElapsed handlers run off the UI
            // thread.
            timer.Elapsed += new ElapsedEventHandler(Timer_DelayElapsed);
        }

        /// <summary>
        /// Event will be fired after the new stupulated time
        /// </summary>
        public event EventHandler DelayElapsed;

        /// <summary>
        /// Disposes the timer
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reset timer with new interval
        /// </summary>
        public void Reset()
        {
            // Restarting on each call means the event fires only once calls stop for the interval,
            // e.g. 500 ms after the last keystroke.
            CheckDisposed();
            timer.Stop();
            timer.Interval = this.interval;
            timer.Start();
        }

        /// <summary>
        /// Disposes the local instance of timer created
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (timer != null)
                {
                    this.timer.Dispose();
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Function to intialize the new stub time
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Timer_DelayElapsed(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // Stopped so the event fires once per Reset instead of repeating.
            timer.Stop();
            OnTimerDelayElapsed();
        }

        /// <summary>
        /// Function to call the DelayElapsed event with new stub time.
        /// </summary>
        private void OnTimerDelayElapsed()
        {
            this.CheckDisposed();
            EventHandler handler = DelayElapsed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Checks if timer is already disposed.
        /// </summary>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                // Reset after Dispose throws, and an Elapsed already queued after Dispose throws
                // on the timer thread.
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
