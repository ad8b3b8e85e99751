using System;
using System.Reflection;

namespace Pellenex.ValvaRo.FilingUI.Mediate
{
	/// <summary>
	/// Represents callback action
	/// </summary>
	internal class WeakAction : WeakReference
	{
		#region Private Fields
		private readonly MethodInfo method;
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor to create weak reference to the callback action target
		/// </summary>
		/// <param name="action">Callback action</param>
		internal WeakAction(Action<object> action) : base(action.Target)
		{
			// The target is held weakly and its MethodInfo strongly, so the delegate can be
			// rebuilt only while the target lives.
			method = action.Method;
		}
		#endregion
		#region Methods

		/// <summary>
		/// Create action
		/// </summary>
		/// <returns>Callback action</returns>
		internal Action<object> CreateAction()
		{
			if (!IsAlive)
			{
				return null;
			}

			try
			{
				// Rebinds by method name on the live target. If the target is collected after the
				// IsAlive check, Target is null and CreateDelegate throws; the exception is caught
				// and null is returned.
				return Delegate.CreateDelegate(typeof(Action<object>), Target, method.Name) as Action<object>;
			}
			catch
			{
				return null;
			}
		}
		#endregion
	}
}
