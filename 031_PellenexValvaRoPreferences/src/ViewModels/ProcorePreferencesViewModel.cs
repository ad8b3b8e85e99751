/*
 * Creates a ProcorePreferencesModel and a Help object for the ProcorePreferences page when built,
 * and exposes them as settable properties. Neither property raises a change notification.
 */
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;
using Pellenex.ValvaRo.Preferences.Enums;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class ProcorePreferencesViewModel
    {
        #region private variable
        private Pellenex.ValvaRo.Preferences.Model.Help help;
        #endregion
        public ProcorePreferencesViewModel()
        {
            // The model is held in an auto-property, while Help uses an explicit backing field.
            // Both behave the same way to callers.
            ProcorePreferencesModel = new Pellenex.ValvaRo.Preferences.Model.ProcorePreferencesModel();
            Help = new Pellenex.ValvaRo.Preferences.Model.Help(HelpPage.ProcorePreferences);
        }
        public Pellenex.ValvaRo.Preferences.Model.ProcorePreferencesModel ProcorePreferencesModel
        {
            get;
            set;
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
    }
}
