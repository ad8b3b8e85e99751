/*
 * Pairs a SearchModel with a Help object for the GeneralSearch help page. Both are created in the
 * constructor and exposed as plain settable properties with no change notification.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class SearchViewModel
    {
        #region Private Variables
        private SearchModel searchModel;
        private Help help;
        #endregion

        #region Constructor
        public SearchViewModel()
        {
            searchModel = new SearchModel();
            // Search uses the GeneralSearch page rather than a page of its own name.
            Help = new Pellenex.ValvaRo.Preferences.Model.Help(HelpPage.GeneralSearch);
        }
        #endregion

        #region Public Properties

        public SearchModel SearchModel
        {
            get
            {
                return searchModel;
            }
            set
            {
                searchModel = value;
            }
        }
        public Help Help
        {
            get
            {
                return help;
            }
            set
            {
                help = value;
            }
        }
        #endregion
    }

}
