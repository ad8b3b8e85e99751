using System.Collections.Generic;
using System.Linq;
using Pellenex.ValvaRo.Collections.Utilities.Enums;
using Pellenex.ValvaRo.Collections.Utilities.Locations;
using Pellenex.ValvaRo.Collections.Utilities.Model;

namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// Undo and redo of an editor tab. Each entry names the action that undoes it and the
	/// locations it acts on: Modify puts back the values of the copies it holds, Remove takes its
	/// locations out of the tab and Add puts them back. Undoing an entry records the opposite one
	/// for redo, and the other way round; a new entry clears what could be redone.
	/// </summary>
	public class RedoUndo
	{
		public RedoUndo()
		{
			this.UndoCommands = new Stack<KeyValuePair<Actions, List<EditableFilingLocation>>>();
			this.RedoCommands = new Stack<KeyValuePair<Actions, List<EditableFilingLocation>>>();
		}

		public Stack<KeyValuePair<Actions, List<EditableFilingLocation>>> UndoCommands { get; private set; }

		public Stack<KeyValuePair<Actions, List<EditableFilingLocation>>> RedoCommands { get; private set; }

		public void PushintoUndo(Actions action, List<EditableFilingLocation> locations)
		{
			this.UndoCommands.Push(new KeyValuePair<Actions, List<EditableFilingLocation>>(action, locations));
			this.RedoCommands.Clear();
		}

		public void Undo(EditPanelTabItem tabItem)
		{
			if (this.UndoCommands.Count > 0)
			{
				this.RedoCommands.Push(Apply(tabItem, this.UndoCommands.Pop()));
				tabItem.UndoDone = true;
			}
		}

		public void Redo(EditPanelTabItem tabItem)
		{
			if (this.RedoCommands.Count > 0)
			{
				this.UndoCommands.Push(Apply(tabItem, this.RedoCommands.Pop()));
			}
		}

		private static KeyValuePair<Actions, List<EditableFilingLocation>> Apply(EditPanelTabItem tabItem, KeyValuePair<Actions, List<EditableFilingLocation>> entry)
		{
			var opposite = new List<EditableFilingLocation>();

			switch (entry.Key)
			{
				case Actions.Modify:
					foreach (EditableFilingLocation values in entry.Value)
					{
						EditableFilingLocation location = values.Source ?? tabItem.Items.FirstOrDefault(item => item.Id == values.Id);

						if (location != null)
						{
							opposite.Add(location.Clone());
							location.Restore(values);
						}
					}

					return new KeyValuePair<Actions, List<EditableFilingLocation>>(Actions.Modify, opposite);

				case Actions.Remove:
					foreach (EditableFilingLocation location in entry.Value)
					{
						if (tabItem.Items.Remove(location))
						{
							opposite.Add(location);
						}
					}

					return new KeyValuePair<Actions, List<EditableFilingLocation>>(Actions.Add, opposite);

				default:
					foreach (EditableFilingLocation location in entry.Value)
					{
						if (!tabItem.Items.Contains(location))
						{
							tabItem.ItemsDeleted.Remove(location);
							tabItem.Items.Add(location);
							opposite.Add(location);
						}
					}

					return new KeyValuePair<Actions, List<EditableFilingLocation>>(Actions.Remove, opposite);
			}
		}
	}
}
