using Pellenex.Wpf.Themes.Common;
using System.Collections.ObjectModel;

namespace ValvaRo.LocationsStatus.Utilities
{
    /// <summary>
    /// Outlook folder tree view node model.
    /// </summary>
    public class OutlookTreeNode : NotifyChange
    {
        #region Private Fields
        private string folderpath;
        private string entryID;
        #endregion

        public OutlookTreeNode()
        {
            this.OutlookTreeNodes = new ObservableCollection<OutlookTreeNode>();
        }

        #region Public Properties
        /// <summary>
        /// Gets or sets value of tree node.
        /// </summary>
        public string FolderPath
        {

            get
            {
                return this.folderpath;
            }
            set
            {
                this.folderpath = value;
                this.RaisePropertyChanged(nameof(this.FolderPath));
            }
        }

        /// <summary>
        /// Value to identify outlook item individually.
        /// </summary>
        public string EntryId
        {
            get
            {
                return this.entryID;
            }
            set
            {
                this.entryID = value;
                this.RaisePropertyChanged(nameof(this.EntryId));
            }
        }

        /// <summary>
        /// Gets or sets the child nodes of this node.
        /// </summary>
        public ObservableCollection<OutlookTreeNode> OutlookTreeNodes { get; set; }
        #endregion
    }
}
