namespace Pellenex.ValvaRo.FilingUI.Mediate
{
	using System;

	/// <summary>
	/// Passes messages between the dialog's view models, models and commands. Callbacks are held
	/// weakly, so a registration does not keep its owner alive.
	/// </summary>
	public class Mediator
	{
		private readonly MessageToActionsMap invocationList = new MessageToActionsMap();

		public void Register(object message, Action<object> callback)
		{
			this.invocationList.AddAction(message, callback);
		}

		/// <summary>
		/// Calls every colleague registered for the message; false when there is none.
		/// </summary>
		public bool NotifyColleagues(object message, object parameter)
		{
			var actions = this.invocationList.GetActions(message);
			if (actions == null || actions.Count == 0)
			{
				return false;
			}
			actions.ForEach(action => action?.Invoke(parameter));
			return true;
		}
	}
}
