/*
 * Holds an action's target only weakly, so it does not keep that target alive, and rebuilds an
 * Action<object> from the stored method's name while the target survives.
 */
namespace Pellenex.ValvaRo.Preferences.Mediate
{
    using System;
    using System.Reflection;

    internal class WeakAction : WeakReference
    {
        private readonly MethodInfo method;

        internal WeakAction(Action<object> action)
            : base(action.Target)
        {
            this.method = action.Method;
        }

        internal Action<object> CreateAction()
        {
            if (!this.IsAlive)
            {
                return null;
            }

            try
            {
                return Delegate.CreateDelegate(typeof(Action<object>), this.Target, this.method.Name) as Action<object>;
            }
            catch
            {
                // A binding failure returns null, the same result as a collected target.
                return null;
            }
        }
    }
}
