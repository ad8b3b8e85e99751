/*
 * Lazily starts a single background STA thread that runs a WPF dispatcher loop, and exposes its
 * Dispatcher so that authentication UI can be run on it. Creation uses double-checked locking on a
 * volatile field. The first caller blocks on an event until the new thread has published its
 * dispatcher.
 */
using System.Threading;
using System.Windows.Threading;


namespace ValvaRo.Authentication.Credential
{
    internal static class StaWindowHost
    {
        private static readonly object _lock = new object();
        /// <summary>
        /// The field is volatile so that the unlocked check sees the value written from the UI
        /// thread.
        /// </summary>
        private static volatile Dispatcher _dispatcher;

        public static Dispatcher Dispatcher
        {
            get
            {
                if (_dispatcher != null)
                    return _dispatcher;

                lock (_lock)
                {
                    // The second check inside the lock ensures that when two callers race, only
                    // one thread gets created.
                    if (_dispatcher != null)
                        return _dispatcher;

                    using (var ready = new ManualResetEventSlim(false))
                    {
                        var t = new Thread(() =>
                        {
                            // CurrentDispatcher creates a dispatcher bound to this new thread, and
                            // it must be stored before Set releases the waiting caller.
                            _dispatcher = Dispatcher.CurrentDispatcher;
                            ready.Set();
                            // Run blocks and processes messages for the rest of the thread's life.
                            Dispatcher.Run();
                        });

                        // WPF windows require an STA thread, and the apartment state must be set
                        // before Start.
                        t.SetApartmentState(ApartmentState.STA);
                        t.IsBackground = true;
                        t.Name = "AuthUIThread";
                        t.Start();

                        // Once Wait returns, Set has already been called, so disposing the event
                        // afterward is fine.
                        ready.Wait();
                    }
                    return _dispatcher;
                }
            }
        }
    }
}
