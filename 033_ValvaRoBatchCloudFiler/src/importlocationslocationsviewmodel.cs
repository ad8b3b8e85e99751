/*
 * Fetches import locations from a web API and filters them by free text for display. The
 * constructor stores the API base and a Graph token in static fields, which the POST body uses, so
 * a newer instance replaces them for all instances. GetImportLocations runs the request on a
 * worker task and blocks until its continuation has filled Items or started a retry. Setting
 * LocationFilter splits it into terms, applies a filter to the default collection view of Items
 * and rebuilds a count status.
 */
using ValvaRo.Authentication;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Data;

namespace ValvaRo.BatchCloudFiler
{
    class ImportLocationsLocationsViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Counts failed fetches in a row; OnImportLocationsRetrieved reads it to decide whether to
        /// retry and resets it after a success.
        /// </summary>
        private int _retryAttempt = 0;
        readonly private List<string> _locationFilterTerms;
        private ImportProtocol _importProtocol;
        private ObservableCollection<ImportLocation> _items;
        private string _infoLabelContent = "Retrieving Import Locations...";
        private ImportLocation _selectedLocation;
        public ImportLocation SelectedLocation
        {
            get
            {
                return _selectedLocation;
            }
            set
            {
                if (_selectedLocation != value)
                {
                    _selectedLocation = value;
                    OnPropertyChanged("SelectedLocation");
                }
            }
        }

        #region Properties

        /// <summary>
        /// Static, so every instance shares the token read by the most recent constructor.
        /// </summary>
        private static string _graphToken = "";

        public ObservableCollection<ImportLocation> Items
        {
            get { return _items; }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public string InfoLabelContent
        {
            get => _infoLabelContent;
            set
            {
                _infoLabelContent = value;
                OnPropertyChanged("InfoLabelContent");
            }
        }

        private static string _apiBase = "";

        #endregion Properties

        #region Filter

        #region Location

        private string _locationFilter;
        /// <summary>
        /// On a change, the terms are rebuilt before the search, because FilterCallback reads
        /// LocationFilterTerms rather than the raw text.
        /// </summary>
        public string LocationFilter
        {
            get => _locationFilter;
            set
            {
                if (_locationFilter != value)
                {
                    _locationFilter = value;
                    OnPropertyChanged(nameof(LocationFilter));
                    BuildLocationFilterTerms();
                    StartSearch();
                }
            }
        }

        public IEnumerable<string> LocationFilterTerms { get { return _locationFilterTerms; } }

        #endregion

        private int _filteredLocationCount;
        public int FilteredLocationCount { get => _filteredLocationCount; }

        private string _locationsStatus;
        public string LocationsStatus
        {
            get => _locationsStatus;

            private set
            {
                if (_locationsStatus != value)
                {
                    _locationsStatus = value;
                    OnPropertyChanged(nameof(LocationsStatus));
                }
            }
        }

        #endregion

        /// <summary>
        /// Reads the Graph token for the first tenant once here; every later request sends this
        /// stored value.
        /// </summary>
        public ImportLocationsLocationsViewModel(string apiBase, ImportProtocol importProtocol)
        {
            _locationFilterTerms = new List<string>();

            _importProtocol = importProtocol;

            _graphToken = AuthTokens.GetForFirstTenant("Graph");

            _apiBase = apiBase;
        }

        #region Methods

        /// <summary>
        /// Only SharePoint is handled; any other protocol throws NotImplementedException, which the
        /// catch logs instead of passing to the caller. Wait blocks the caller until the
        /// continuation finishes, and because a retry calls this method from inside that
        /// continuation, the first Wait returns only after the last attempt.
        /// </summary>
        public void GetImportLocations(ImportProtocol importProtocol)
        {
            Logger.Log($"Retrieving import locations");

            try
            {
                if (importProtocol == ImportProtocol.SharePoint)
                {
                    // Task.Run unwraps the async lambda into a Task<List<ImportLocation>>, and
                    // ContinueWith runs whether it succeeded or faulted, so failures reach
                    // OnImportLocationsRetrieved as task.Exception rather than through Wait.
                    Task.Run(() => GetImportLocations()).ContinueWith(OnImportLocationsRetrieved).Wait();
                }
                else
                {
                    throw new NotImplementedException();
                }
            }
            catch (Exception e)
            {
                Logger.Log($"Retrieving import locations failed:{Environment.NewLine}{e.Message}{Environment.NewLine}{e.StackTrace}");
            }
        }

        #endregion Methods

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        #endregion Events

        #region Filtering

        /// <summary>
        /// Splits LocationFilter on any run of whitespace and drops empty pieces: "  north   hr "
        /// gives ["north", "hr"].
        /// </summary>
        private void BuildLocationFilterTerms()
        {
            _locationFilterTerms.Clear();

            string term = string.Empty;

            foreach (char @char in LocationFilter)
            {
                if (char.IsWhiteSpace(@char))
                {
                    if (term.Length > 0)
                    {
                        _locationFilterTerms.Add(term);

                        term = string.Empty;
                    }
                }
                else
                {
                    term += @char.ToString();
                }
            }
            if (term.Length > 0)
            {
                _locationFilterTerms.Add(term);
            }

            OnPropertyChanged(nameof(LocationFilterTerms));
        }

        /// <summary>
        /// Does nothing until Items is loaded. The default view is shared by the controls bound to
        /// Items, so the filter applies to each of them; its Count after Refresh is the number of
        /// locations that passed.
        /// </summary>
        private void StartSearch()
        {
            if (Items == null)
            {
                return;
            }

            var collectionView = CollectionViewSource.GetDefaultView(Items);

            collectionView.Filter = FilterCallback;

            collectionView.Refresh();

            _filteredLocationCount = ((CollectionView)collectionView).Count;

            BuildLocationsStatusString();
        }

        /// <summary>
        /// Keeps a location only if every term occurs in its description or its collection,
        /// ignoring case under the current culture; with no terms it is kept. For example, terms
        /// ["north", "hr"] keep a location described as North Office in collection HR Sites.
        /// </summary>
        private bool FilterCallback(object item)
        {
            var importLocation = (SharePointImportLocation)item;
            var description = importLocation.Description;
            var collection = importLocation.Collection;

            bool containsAll = true;

            foreach (string term in LocationFilterTerms)
            {
                if (description.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) == -1
                    && collection.IndexOf(term, StringComparison.CurrentCultureIgnoreCase) == -1)
                {
                    containsAll = false;

                    break;
                }
            }

            return containsAll;
        }

        /// <summary>
        /// Gives "3 filtered from 10 Locations" when filter terms exist, otherwise "10 Locations",
        /// with the numbers formatted in the current culture.
        /// </summary>
        private void BuildLocationsStatusString()
        {
            var locationsStatus = string.Empty;
            var currentCulture = CultureInfo.CurrentCulture;

            if (LocationFilterTerms.Count() > 0)
            {
                locationsStatus = string.Format(currentCulture, "{0} filtered from ", FilteredLocationCount);
            }

            locationsStatus += string.Format(currentCulture, "{0} Locations", Items.Count);

            LocationsStatus = locationsStatus;
        }

        #endregion

        #region Api

        /// <summary>
        /// On success Items is replaced with a new collection and the retry count is reset; on the
        /// final failure only the last exception is logged.
        /// </summary>
        private void OnImportLocationsRetrieved(Task task)
        {
            var locations = task as Task<List<ImportLocation>>;

            if (locations.Exception == null)
            {
                List<ImportLocation> sharepointImportLocations = locations.Result.ToList();

                Items = new ObservableCollection<ImportLocation>(sharepointImportLocations);
                _retryAttempt = 0;

                InfoLabelContent = "Import locations retrieved.";
            }
            else
            {
                // A fetch is retried up to 3 times, 4 attempts in all; a success resets the count.
                if (_retryAttempt < 3)
                {
                    _retryAttempt++;

                    InfoLabelContent = $"Retrieving import locations. Retrying, attempt {_retryAttempt}...";

                    GetImportLocations(_importProtocol);
                }
                else
                {
                    Logger.Log(locations.Exception);
                    InfoLabelContent = "Couldn't retrieve import locations.";
                }
            }
        }

        async private Task<List<ImportLocation>> GetImportLocations()
        {
            // Sets the allowed TLS versions for the whole process, so the setting affects every
            // later connection, not only this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            // _apiBase is joined without a separator, so it must end with a slash for the path to
            // form correctly.
            Uri uri = new Uri($"{_apiBase}api/locations/t1231");

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            // The body is a compact JSON object carrying the API key and the Graph token, sent as
            // UTF-8 application/json.
            var payload = new JObject
            {
                { "apiKey", ApiKeys.GetLocations },
                { "graphToken", _graphToken }
            };
            var jsonPayload = new StringContent(payload.ToString(Newtonsoft.Json.Formatting.None), Encoding.UTF8, "application/json");

            HttpResponseMessage result = null;
            List<ImportLocation> cloudFilingLocationsList = null;

            using (HttpClient httpClient = new())
            {
                try
                {
                    // A timeout or cancellation is logged and rethrown, which faults the task and
                    // so leads to a retry.
                    result = await httpClient.PostAsync(uri, jsonPayload);
                }
                catch (WebException ex)
                {
                    Logger.Log("Web Exception: " + ex.Message);
                }
                catch (TaskCanceledException ex)
                {
                    if (ex.CancellationToken == cancellationTokenSource.Token)
                    {
                        // a real cancellation, triggered by the caller
                        Logger.Log("CANCELLED");
                    }
                    else
                    {
                        // a web request timeout
                        Logger.Log("TIMEOUT");
                    }

                    throw;
                }


                // The body must be a JSON object with a locations array; a body without one throws
                // here, which also faults the task and leads to a retry.
                string responseString = result.Content.ReadAsStringAsync().Result.ToString();

                List<JToken> locationsList = JObject.Parse(responseString)["locations"].Children().ToList();

                cloudFilingLocationsList = new();

                foreach (JToken location in locationsList)
                {
                    // Each array element is deserialized as a SharePointImportLocation, the
                    // subtype that FilterCallback casts to.
                    ImportLocation importLocation = location.ToObject<SharePointImportLocation>();

                    cloudFilingLocationsList.Add(importLocation);
                }
            }

            return cloudFilingLocationsList;
        }

        #endregion
    }
}
