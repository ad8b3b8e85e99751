namespace Pellenex.ValvaRo.BackupAndRestore.Mediate
{
    using System;
    using System.Collections.Generic;
    using Pellenex.ValvaRo.BackupAndRestore.Enums;

    /// <summary>
    /// Passes messages between the wizard's pages, models and window. Messages are sent from the
    /// backup and restore threads too, so the map is locked and each message calls a snapshot of
    /// its callbacks.
    /// </summary>
    public class Mediator
    {
        private readonly Dictionary<MediatorMessage, List<Action<object>>> map = new Dictionary<MediatorMessage, List<Action<object>>>();

        public void Register(MediatorMessage message, Action<object> callback)
        {
            lock (this.map)
            {
                List<Action<object>> callbacks;
                if (!this.map.TryGetValue(message, out callbacks))
                {
                    callbacks = new List<Action<object>>();
                    this.map[message] = callbacks;
                }

                callbacks.Add(callback);
            }
        }

        public void NotifyColleagues(MediatorMessage message, object parameter)
        {
            Action<object>[] callbacks;
            lock (this.map)
            {
                List<Action<object>> registered;
                if (!this.map.TryGetValue(message, out registered))
                {
                    return;
                }

                callbacks = registered.ToArray();
            }

            foreach (Action<object> callback in callbacks)
            {
                callback(parameter);
            }
        }

        public void UnregisterAllMessages()
        {
            lock (this.map)
            {
                this.map.Clear();
            }
        }
    }
}
