using System;
using System.Windows.Forms;

namespace MmSearch
{
    /// <summary>
    /// A simple timer proxy class that ticks only once no matter how
    /// many times it is reset within the delay timespan.
    /// It waits for this time period to elapse before raising the Tick
    /// event.
    /// </summary>
    internal class TimerDelay : IDisposable
    {
        /// <summary>
        /// Timer used for delay.
        /// </summary>
        private Timer timer;

        /// <summary>
        /// Delay interval.
        /// </summary>
        private int interval;

        /// <summary>
        /// Flag to indicate whether this object has been disposed of.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Initialises a new instance of the <see cref="TimerDelay"/> class.
        /// </summary>
        internal TimerDelay()
            : this(SystemInformation.DoubleClickTime * 2)
        {
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="TimerDelay"/> class.
        /// </summary>
        /// <param name="interval">The time delay interval to wait for inactivity before tick event.</param>
        internal TimerDelay(int interval)
        {
            // The parameterless constructor passes twice the system double-click time, so 500 ms
            // gives 1000 ms. The interval is applied on each Reset and must be positive, because
            // setting Timer.Interval to zero or less throws ArgumentOutOfRangeException.
            this.interval = interval;
            // A Windows Forms timer ticks through the message loop of the thread that created it,
            // so Tick runs on that thread.
            this.timer = new Timer();
            this.timer.Tick += this.Timer_Tick;
        }

        /// <summary>
        /// This event is raised after the delay period is complete.
        /// </summary>
        internal event EventHandler Tick;

        /// <summary>
        /// Disposes of assets used by this object.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Reset the delay timer period.
        /// </summary>
        internal void Reset()
        {
            this.CheckDisposed();
            // Stopping first restarts the countdown, so each call pushes the tick back by a full
            // interval. With a 1000 ms interval, calls at 0 ms and 800 ms give one tick at 1800
            // ms.
            this.timer.Stop();
            this.timer.Interval = this.interval;
            this.timer.Start();
        }

        /// <summary>
        /// Disposes of assets used by this object.
        /// </summary>
        /// <param name="disposing">Indicates whether managed objects are to be disposed.</param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.timer != null)
                {
                    this.timer.Dispose();
                }

                // Dispose(false) leaves the flag unset, so only the explicit Dispose marks the
                // instance unusable.
                this.disposed = true;
            }
        }

        /// <summary>
        /// When timer ticks, the delay timer elapsed completely and raise the Tick event.
        /// </summary>
        /// <param name="sender">The sender to relay.</param>
        /// <param name="e">The event arguments to relay.</param>
        private void Timer_Tick(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // Stopping here makes the tick fire once per burst of resets instead of repeating
            // every interval.
            this.timer.Stop();
            this.OnTick();
        }

        /// <summary>
        /// Raises the Tick event, informing subscribers that enough time
        /// has elapsed and something needs to happen.
        /// </summary>
        private void OnTick()
        {
            this.CheckDisposed();
            EventHandler handler = this.Tick;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Checks whether this instance has been disposed of and throws an exception if so.
        /// </summary>
        /// <exception cref="ObjectDisposedException">If this instance has been disposed of.</exception>
        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
    }
}
