namespace Pellenex.ValvaRo.Preferences.Mediate
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Passes messages between the windows and models of the preferences. Keys are message enum
    /// values or "{Message}_{suffix}" strings; callbacks are held weakly.
    /// </summary>
    public class Mediator
    {
        private readonly Dictionary<object, List<WeakAction>> map = new Dictionary<object, List<WeakAction>>();

        public void Register(object message, Action<object> callback)
        {
            List<WeakAction> actions;
            if (!map.TryGetValue(message, out actions))
            {
                actions = new List<WeakAction>();
                map[message] = actions;
            }

            actions.Add(new WeakAction(callback));
        }

        public void NotifyColleagues(object message, object parameter = null)
        {
            List<WeakAction> actions;
            if (!map.TryGetValue(message, out actions))
            {
                return;
            }

            actions.RemoveAll(a => !a.IsAlive);
            foreach (WeakAction weakAction in actions.ToArray())
            {
                Action<object> action = weakAction.CreateAction();
                if (action != null)
                {
                    action(parameter);
                }
            }
        }

        public void UnregisterAllMessages()
        {
            map.Clear();
        }
    }
}
