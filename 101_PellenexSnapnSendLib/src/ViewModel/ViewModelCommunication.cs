using System;
using System.Collections.Generic;

namespace Pellenex.SnapnSendLib.ViewModel
{
    /// <summary>
    /// Messages view models send one another, and the one messenger that carries them.
    /// </summary>
    public static class ViewModelCommunication
    {
        /// <summary>The delay before a timed screen capture changed; the parameter is the new number of seconds.</summary>
        public const string TimerChanged = "TimerChanged";

        public static readonly Messenger Messenger = new Messenger();
    }

    /// <summary>
    /// Passes a message with its parameter to every colleague registered for it.
    /// </summary>
    public class Messenger
    {
        private readonly Dictionary<string, List<Action<object>>> colleagues = new Dictionary<string, List<Action<object>>>();

        public void Register(string message, Action<object> callback)
        {
            lock (colleagues)
            {
                List<Action<object>> callbacks;
                if (!colleagues.TryGetValue(message, out callbacks))
                {
                    colleagues[message] = callbacks = new List<Action<object>>();
                }
                callbacks.Add(callback);
            }
        }

        public void NotifyColleagues(string message, object parameter)
        {
            List<Action<object>> callbacks;
            lock (colleagues)
            {
                if (!colleagues.TryGetValue(message, out callbacks))
                {
                    return;
                }
                callbacks = new List<Action<object>>(callbacks);
            }
            foreach (Action<object> callback in callbacks)
            {
                callback(parameter);
            }
        }
    }
}
