using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Pellenex.ValvaRo.Collections.Utilities.IO;
using Pellenex.ValvaRo.Collections.Utilities.Model;

namespace Pellenex.ValvaRo.Collections.Utilities.Locations
{
	/// <summary>
	/// Steps through the locations whose description or path matches a pattern, selecting one at a
	/// time and wrapping round at either end.
	/// </summary>
	public class FilingLocationsIterator
	{
		private readonly List<EditableFilingLocation> items;
		private int index = -1;
		private Regex regex;

		public FilingLocationsIterator(List<EditableFilingLocation> items)
		{
			this.items = items;
		}

		public event EventHandler<ItemEventArgs<EditableFilingLocation>> SelectionChanged;

		private EditableFilingLocation Current
		{
			get { return this.index >= 0 && this.index < this.items.Count ? this.items[this.index] : null; }
		}

		/// <summary>
		/// Unselects the current match.
		/// </summary>
		public void Clear()
		{
			if (this.Current != null)
			{
				this.Current.IsSelected = false;
			}
		}

		public void SelectFirst(Regex regex)
		{
			this.index = -1;
			this.SelectNext(regex);
		}

		public void SelectNext(Regex regex)
		{
			this.Select(regex, 1);
		}

		public void SelectPrevious(Regex regex)
		{
			this.Select(regex, -1);
		}

		/// <summary>
		/// Replaces the matched text of the current match, in its description and its path.
		/// </summary>
		public void Replace(string replaceTerm)
		{
			EditableFilingLocation location = this.Current;

			if (location == null || this.regex == null)
			{
				return;
			}

			bool replaced = false;

			if (location.DescriptionContains(this.regex))
			{
				location.ReplaceDescription(this.regex, replaceTerm);
				replaced = true;
			}

			if (location.FolderContains(this.regex))
			{
				location.ReplaceFolder(this.regex, replaceTerm);
				replaced = true;
			}

			if (replaced && location.RowState == EditorRowState.Unchanged.ToString())
			{
				location.RowState = EditorRowState.Modified.ToString();
			}
		}

		private void Select(Regex regex, int step)
		{
			this.regex = regex;
			int start = this.index < 0 && step < 0 ? 0 : this.index;

			for (int count = 1; count <= this.items.Count; count++)
			{
				int candidate = ((start + step * count) % this.items.Count + this.items.Count) % this.items.Count;

				if (this.items[candidate].Contains(regex))
				{
					this.index = candidate;
					this.items[candidate].IsSelected = true;
					this.SelectionChanged?.Invoke(this, new ItemEventArgs<EditableFilingLocation>(this.items[candidate]));
					return;
				}
			}
		}
	}
}
