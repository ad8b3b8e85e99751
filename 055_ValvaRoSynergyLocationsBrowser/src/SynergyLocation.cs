/*
 * Defines the three node kinds and the bindable node that the browser tree displays. Each
 * SynergyLocation holds its organisation's API slug, its id, display name and a full path built
 * from its parent's path, plus a child list that the view model fills as nodes are expanded.
 * Placeholder nodes with empty id and name stand in for children not yet loaded.
 */
using Pellenex.Wpf;
using System.Collections.ObjectModel;

namespace ValvaRo.SynergyLocationsBrowser
{
    /// <summary>
    /// The tree nests these levels: organisations contain projects, projects contain folders, and
    /// folders nest further folders.
    /// </summary>
    public enum LocationType
    {
        Organisation,
        Project,
        Folder
    }

    public class SynergyLocation : BindableObject
    {
        string fullPath;
        string name;
        string id;
        string slug;
        LocationType locationType;

        #region Constuctor

        public SynergyLocation(string slug, string name, string fullPath, string id, LocationType locationType)
        {
            this.FullPath = fullPath;
            this.Id = id;
            this.Name = name;
            this.LocationType = locationType;
            this.Slug = slug;

            this.Children = new ObservableCollection<SynergyLocation>();
        }

        #endregion Constuctor

        #region Public Properties

        /// <summary>
        /// Observable so that clearing or adding items updates the tree at once; the view model
        /// changes its contents rather than replacing it.
        /// </summary>
        public ObservableCollection<SynergyLocation> Children { get; set; }

        /// <summary>
        /// This and the following setters raise a change only when the value actually differs.
        /// </summary>
        public string Id
        {
            get { return this.id; }
            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    this.RaisePropertyChanged("Id");
                }
            }
        }

        public LocationType LocationType
        {
            get { return this.locationType; }
            set
            {
                if (this.locationType != value)
                {
                    this.locationType = value;
                    this.RaisePropertyChanged("LocationType");
                }
            }
        }

        public string FullPath
        {
            get { return this.fullPath; }
            set
            {
                if (this.fullPath != value)
                {
                    this.fullPath = value;
                    this.RaisePropertyChanged("FullPath");
                }
            }
        }

        public string Name
        {
            get { return this.name; }
            set
            {
                if (this.name != value)
                {
                    this.name = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }

        /// <summary>
        /// Set once in the constructor and raises no change notification; child nodes copy it from
        /// their parent for later requests.
        /// </summary>
        public string Slug { get; private set; }

        #endregion Public Properties
    }
}
