/*
 * Serves a two-button dialog in which each command logs the click and then sets DialogResult on
 * the window passed as the command parameter. Reload sets it to true and Overwrite sets it to
 * false. Setting DialogResult closes a window opened with ShowDialog and hands the choice back as
 * that call's return value.
 */
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Preferences.IO;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.Model;
using System.Diagnostics.CodeAnalysis;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    [ExcludeFromCodeCoverage]
    public class ReloadOrOverwriteViewModel : NotifyChange
    {
        public ReloadOrOverwriteViewModel()
        {
        }

        #region Public Commands

        public ICommand OverwriteCommand
        {
            get
            {
                // The command parameter is expected to be the dialog Window itself. A new command
                // is built on each read.
                return new RelayCommand<Window>((para) =>
                    {
                        PreferencesLogger.Instance.Log("Overwrite button clicked on ReloadOrOverwrite dialog", string.Empty, Diagnostics.ReportLevelType.Informational);
                        // False from ShowDialog means Overwrite. Cancelling the dialog another way
                        // also yields a value that is not true, so callers should test for true to
                        // mean Reload.
                        para.DialogResult = false;
                    });
            }
        }

        public ICommand ReloadCommand
        {
            get
            {
                return new RelayCommand<Window>((para) =>
                    {
                        PreferencesLogger.Instance.Log("Reload button clicked on ReloadOrOverwrite dialog", string.Empty, Diagnostics.ReportLevelType.Informational);
                        para.DialogResult = true;
                    });
            }
        }
        #endregion Public Commands

    }
}
