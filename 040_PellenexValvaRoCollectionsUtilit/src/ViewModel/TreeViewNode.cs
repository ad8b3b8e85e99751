using System.Collections.Generic;

namespace Pellenex.ValvaRo.Collections.Utilities.ViewModel
{
	/// <summary>
	/// A folder in the add-multiple-locations tree. A tick set on a node goes down to its children
	/// and up to its parent, which shows null while its children differ; Initialize links the
	/// children to their parent.
	/// </summary>
	public class TreeViewNode : BindableObject
	{
		private readonly List<TreeViewNode> children = new List<TreeViewNode>();
		private TreeViewNode parent;
		private bool? isChecked = false;
		private bool isExpanded;
		private bool isSelected;

		public TreeViewNode(string folder)
		{
			this.Folder = folder;
		}

		public TreeViewNode(string folder, string entryID)
			: this(folder)
		{
			this.EntryID = entryID;
		}

		public string Folder { get; private set; }

		public string EntryID { get; private set; }

		/// <summary>
		/// The name shown for the node: the last part of its folder path.
		/// </summary>
		public string Header
		{
			get { return this.Folder.TrimEnd('\\', '/').Substring(this.Folder.TrimEnd('\\', '/').LastIndexOfAny(new[] { '\\', '/' }) + 1); }
		}

		public List<TreeViewNode> Children
		{
			get { return this.children; }
		}

		public bool? IsChecked
		{
			get { return this.isChecked; }
			set { this.SetIsChecked(value, true, true); }
		}

		public bool IsExpanded
		{
			get { return this.isExpanded; }
			set
			{
				this.isExpanded = value;
				this.RaisePropertyChanged("IsExpanded");
			}
		}

		public bool IsSelected
		{
			get { return this.isSelected; }
			set
			{
				this.isSelected = value;
				this.RaisePropertyChanged("IsSelected");
			}
		}

		public void AddChild(TreeViewNode child)
		{
			this.children.Add(child);
			this.RaisePropertyChanged("Children");
		}

		public void ClearChild()
		{
			this.children.Clear();
			this.RaisePropertyChanged("Children");
		}

		public void Initialize()
		{
			foreach (TreeViewNode child in this.children)
			{
				child.parent = this;
				child.Initialize();
			}
		}

		private void SetIsChecked(bool? value, bool updateChildren, bool updateParent)
		{
			if (value == this.isChecked)
			{
				return;
			}

			this.isChecked = value;

			if (updateChildren && value.HasValue)
			{
				this.children.ForEach(child => child.SetIsChecked(value, true, false));
			}

			if (updateParent && this.parent != null)
			{
				this.parent.VerifyCheckState();
			}

			this.RaisePropertyChanged("IsChecked");
		}

		private void VerifyCheckState()
		{
			bool? state = null;

			for (int i = 0; i < this.children.Count; ++i)
			{
				bool? current = this.children[i].IsChecked;
				if (i == 0)
				{
					state = current;
				}
				else if (state != current)
				{
					state = null;
					break;
				}
			}

			this.SetIsChecked(state, false, true);
		}
	}
}
