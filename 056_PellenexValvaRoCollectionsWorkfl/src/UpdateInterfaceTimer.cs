using System;
using System.Windows.Threading;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    /// <summary>
    /// Ticks on the dispatcher of the thread that created it, so handlers may update the window.
    /// </summary>
    internal class UpdateInterfaceTimer
    {
        private readonly DispatcherTimer timer;

        public UpdateInterfaceTimer(TimeSpan interval)
        {
            this.timer = new DispatcherTimer { Interval = interval };
            this.timer.Tick += (sender, eve) => this.OnTick?.Invoke(this, eve);
        }

        public event EventHandler OnTick;

        public void Start()
        {
            this.timer.Start();
        }

        public void Stop()
        {
            this.timer.Stop();
        }
    }
}
