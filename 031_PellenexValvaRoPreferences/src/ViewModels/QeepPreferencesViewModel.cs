/*
 * Creates a QeepPreferencesModel and a Help object for the QeepPreferences help page when built,
 * and exposes both as settable properties. The class raises no change notification, so bindings
 * see only the objects present when they first read them.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class QeepPreferencesViewModel
    {
        #region Private Variables
        private QeepPreferencesModel qeepPreferencesModel;
        private Help help;
        #endregion

        #region Constructor
        public QeepPreferencesViewModel()
        {
            qeepPreferencesModel = new QeepPreferencesModel();
            // The page value passed here chooses which help content this view model points to.
            Help = new Pellenex.ValvaRo.Preferences.Model.Help(HelpPage.QeepPreferences);
        }
        #endregion

        #region Public Properties

        public QeepPreferencesModel QeepPreferencesModel
        {
            get
            {
                return qeepPreferencesModel;
            }
            set
            {
                qeepPreferencesModel = value;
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
