/*
 * Represents one node in a bindable location tree, holding its URLs, type, id, title and an
 * observable list of child nodes. Each property setter raises a change notification only when the
 * value actually changes. Filtering works recursively: SetFiler decides whether a node or any of
 * its descendants matches a title filter. The parent writes each child's FilterValue, which in
 * turn drives the FilterValued visibility used for showing or collapsing that child.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;

using Pellenex.Wpf;

namespace ValvaRo.SharePointLocationsBrowser
{

    /// <summary>
    /// Sharepoint location class which is of each node in the tree
    /// </summary>
    public class SharePointLocation : BindableObject
    {
        private string relativeUrl;
        private string rootUrl;
        private LocationType locationType;
        private string id;
        private string title;
        /// <summary>
        /// FilterValued starts at the Visibility enum default, Visible, which agrees with
        /// filterValue starting at true, so a new node is shown before any filter is applied.
        /// </summary>
        private Visibility filterValued;
        private bool filterValue = true;

        /// <summary>
        /// SharePointLocation constructor
        /// </summary>
        /// <param name="rootUrl"></param>
        /// <param name="relativeUrl"></param>
        /// <param name="locationType"></param>
        /// <param name="id"></param>
        /// <param name="title"></param>
        public SharePointLocation(string rootUrl, string relativeUrl, LocationType locationType, string id, string title)
        {
            RootUrl = rootUrl;
            RelativeUrl = relativeUrl;
            LocationType = locationType;
            Id = id;
            Title = title;
            // The child list always starts empty rather than null, so SetFiler can iterate it
            // without a null check.
            SharePointLocationNodes = new ObservableCollection<SharePointLocation>();
        }

        /// <summary>
        /// A List holding the nodes of a Node
        /// </summary>
        public ObservableCollection<SharePointLocation> SharePointLocationNodes { get; set; }

        /// <summary>
        /// Relative url of the resulted node
        /// </summary>
        public string RelativeUrl
        {
            get { return this.relativeUrl; }

            set
            {
                // Assigning an equal value raises no PropertyChanged; the other setters below
                // follow the same rule.
                if (this.relativeUrl != value)
                {
                    this.relativeUrl = value;
                    RaisePropertyChanged("RelativeUrl");
                }
            }
        }

        /// <summary>
        /// RootUrl of the node
        /// </summary>
        public string RootUrl
        {
            get { return this.rootUrl; }

            set
            {
                if (this.rootUrl != value)
                {
                    this.rootUrl = value;
                    RaisePropertyChanged("RootUrl");
                }
            }
        }


        /// <summary>
        /// LocationType of the resulted node
        /// </summary>
        public LocationType LocationType
        {
            get { return this.locationType; }
            set
            {
                if (this.locationType != value)
                {
                    this.locationType = value;
                    RaisePropertyChanged("LocationType");
                }
            }
        }


        /// <summary>
        /// Id of the resulted  node
        /// </summary>
        public string Id
        {
            get { return this.id; }
            set
            {
                if (this.id != value)
                {
                    this.id = value;
                    RaisePropertyChanged("Id");
                }
            }
        }

        /// <summary>
        /// Title of the resulted node as in sharepoint
        /// </summary>
        public string Title
        {
            get { return this.title; }
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// FilterValued
        /// </summary>
        public Visibility FilterValued
        {
            get { return this.filterValued; }
            set
            {
                if (this.filterValued != value)
                {
                    this.filterValued = value;
                    RaisePropertyChanged("FilterValued");
                }
            }
        }

        /// <summary>
        /// FilterValue
        /// </summary>
        public bool FilterValue
        {
            get { return this.filterValue; }
            set
            {
                if (this.filterValue != value)
                {
                    this.filterValue = value;
                    // FilterValued is updated only through this setter, so setting FilterValued
                    // directly leaves FilterValue unchanged and the two can drift apart.
                    if (this.filterValue)
                    {
                        FilterValued = Visibility.Visible;
                    }
                    else
                    {
                        FilterValued = Visibility.Collapsed;
                    }
                    RaisePropertyChanged("FilterValue");
                }
            }
        }

        /// <summary>
        /// This methods check if filter string is matched for the particular node
        /// </summary>
        /// <param name="filter"></param>
        /// <returns></returns>
        public bool SetFiler(string filter)
        {
            bool filterValueSet = false;
            // An empty filter counts as a match, but the loop below still runs, so children
            // without an Id are hidden even when no filter is set.
            if (String.IsNullOrEmpty(filter))
            {
                filterValueSet = true;
            }
            else
            {
                // A node without an Id fails any non-empty filter and returns before the loop,
                // leaving its children's FilterValue untouched.
                if (String.IsNullOrEmpty(this.Id))
                {
                    filterValueSet = false;
                    return filterValueSet;
                }

                // This is a case-insensitive substring test; for example, filter "doc" matches
                // Title "Shared Documents".
                if (this.Title.IndexOf(filter, System.StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    filterValueSet = true;
                }
            }

            // Each child's visibility is set here by its parent, and a child reports true if it or
            // any of its descendants matched, so ancestors of a match stay visible. For example,
            // with filter "doc" and the tree Root > "Site" > "Shared Documents", the grandchild
            // matches, so Site's SetFiler returns true and Site is shown even though its own title
            // does not match.
            foreach (SharePointLocation spLocation in this.SharePointLocationNodes)
            {
                if (String.IsNullOrEmpty(spLocation.Id))
                {
                    spLocation.FilterValue = false;
                }
                else if (spLocation.SetFiler(filter))
                {
                    spLocation.FilterValue = true;
                    filterValueSet = true;
                }
                else
                {
                    spLocation.FilterValue = false;
                }
            }

            return filterValueSet;
        }

        /// <summary>
        /// Concatenates the information of ServerPath, RelativeUrl, LocationType,Id and Title.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // This produces one labelled line per field for diagnostics, and the RootUrl value
            // appears under the label "ServerPath".
            return string.Format("ServerPath:{0}" + System.Environment.NewLine + "RelativeUrl:{1}" + System.Environment.NewLine + "LocationType:{2}" + System.Environment.NewLine + "Id:{3}" + System.Environment.NewLine + "Title:{4}", this.RootUrl, this.RelativeUrl, this.LocationType.ToString(), this.Id, this.Title);
        }
    }

}
