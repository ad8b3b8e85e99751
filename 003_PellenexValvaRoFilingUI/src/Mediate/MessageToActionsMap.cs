using System;
using System.Collections.Generic;

namespace Pellenex.ValvaRo.FilingUI.Mediate
{
	/// <summary>
	/// Map class to store message and action objects
	/// </summary>
	internal class MessageToActionsMap
	{
		#region Private Fields
		/// <summary>
		/// Callbacks are stored as WeakActions, so registering does not keep a colleague alive.
		/// Keys are matched with the message object's Equals and GetHashCode.
		/// </summary>
		private readonly Dictionary<object, List<WeakAction>> map;
		#endregion

		#region Constructor
		internal MessageToActionsMap()
		{
			// Dictionary containing message name/actions
			map = new Dictionary<object, List<WeakAction>>();
		}
		#endregion

		#region Methods

		/// <summary>
		/// Add new message and action objects
		/// </summary>
		/// <param name="message">message object to add</param>
		/// <param name="callback">message mediator callback</param>
		internal void AddAction(object message, Action<object> callback)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			if (!map.ContainsKey(message))
			{
				map[message] = new List<WeakAction>();
			}

			// Duplicates are not checked: registering the same callback twice adds two entries,
			// and both are returned.
			map[message].Add(new WeakAction(callback));
		}

		/// <summary>
		/// Get collection of actions for the specified message
		/// </summary>
		/// <param name="message">message object</param>
		/// <returns>collection of actions for the specified message</returns>
		internal List<Action<object>> GetActions(object message)
		{
			if (message == null)
			{
				throw new ArgumentNullException("message");
			}

			if (!map.ContainsKey(message))
			{
				// Null, not an empty list, for a message with no entry. That includes a message
				// whose callbacks have all died and been purged.
				return null;
			}

			List<WeakAction> weakActions = map[message];
			List<Action<object>> actions = new List<Action<object>>();

			// Walks backwards so RemoveAt does not shift entries not yet visited. The result comes
			// out in reverse registration order: registering A, B, C gives C, B, A.
			for (int index = weakActions.Count - 1; index > -1; --index)
			{
				WeakAction weakAction = weakActions[index];

				if (!weakAction.IsAlive)
				{
					weakActions.RemoveAt(index);
					continue;
				}

				// CreateAction can still return null if the target is collected after the IsAlive
				// check or the delegate cannot be bound, so the list can hold null entries.
				actions.Add(weakAction.CreateAction());
			}

			// Once every callback is dead the key is dropped. This call then returns an empty list
			// and the next one returns null.
			RemoveMessageIfNecessary(weakActions, message);

			return actions;
		}

		/// <summary>
		/// Remove a messgae if its tied only to dead actions
		/// </summary>
		/// <param name="weakActions">Weak action collection object </param>
		/// <param name="message">Message that posted the weakaction</param>
		private void RemoveMessageIfNecessary(List<WeakAction> weakActions, object message)
		{
			if (weakActions.Count == 0)
			{
				map.Remove(message);
			}
		}

		#endregion
	}
}
