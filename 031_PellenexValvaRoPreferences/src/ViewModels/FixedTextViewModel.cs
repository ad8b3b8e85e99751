using System.Globalization;
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Preferences.Logger;
using Pellenex.ValvaRo.Preferences.Model;
using Pellenex.Wpf.Themes.CustomControls.MessageBox;
using RegEx = System.Text.RegularExpressions;

namespace Pellenex.ValvaRo.Preferences.ViewModels
{
    /// <summary>
    /// This is a view-model for FixedText.xaml
    /// </summary>
    public class FixedTextViewModel : NotifyChange
    {
        #region Private members
        private string fixedText;
        private string illegalCharacters;
        /// <summary>
        /// When true, text made only of spaces may be confirmed, and only empty text is refused.
        /// </summary>
        private bool onlyWhiteSpaceCharsAllowed;
        private string fixedTextTitle = "Enter fixed text...";
        private string pattern = string.Empty;
        private RegEx.Regex regx = null;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="FixedTextViewModel" /> class.
        /// </summary>
        /// <param name="illegalCharacters">illegal characters</param>
        /// <param name="onlyWhiteSpaceCharsAllowed">flag for white space behaviour</param>
        public FixedTextViewModel(string illegalCharacters, bool onlyWhiteSpaceCharsAllowed)
        {
            PreferencesLogger.Instance.Log("Loading FixedText dialog settings", string.Empty, Diagnostics.ReportLevelType.Debug);

            this.illegalCharacters = illegalCharacters;
            this.onlyWhiteSpaceCharsAllowed = onlyWhiteSpaceCharsAllowed;

            // No regex is built when illegal characters are null or empty. OnButtonOK tests the
            // same condition before calling IsTextValid, so regx is never read while null.
            if (!string.IsNullOrEmpty(this.illegalCharacters))
            {
                // A backslash is put before the first illegal character inside a character class.
                // For example, "," gives the pattern "[\,]", which matches any comma.
                pattern = string.Format(CultureInfo.InvariantCulture, @"[\{0}]", this.illegalCharacters);
                regx = new RegEx.Regex(pattern);
            }
            else
            {
                PreferencesLogger.Instance.Log("illegal characters set is empty", string.Empty, Diagnostics.ReportLevelType.Debug);
            }
        }
        #endregion

        #region Public property
        /// <summary>
        /// Gets or sets fixedText property
        /// </summary>
        public string FixedText
        {
            get
            {
                return fixedText;
            }

            set
            {
                fixedText = value;
                OnPropertyChanged("FixedText");
            }
        }
        

        /// <summary>
        /// Gets or sets fixedTextTitle property
        /// </summary>
        public string FixedTextTitle
        {
            get
            {
                return fixedTextTitle;
            }

            set
            {
                fixedTextTitle = value;
                OnPropertyChanged("FixedTextTitle");
            }
        }
        #endregion

        #region Command methods
        public ICommand OkCommand
        {
            get
            {
                return new RelayCommand<object>(
                    (para) =>
                {
                    PreferencesLogger.Instance.Log("Ok button clicked on FixedText dialog", string.Empty, Diagnostics.ReportLevelType.Debug);
                    this.OnButtonOK(para);
                }, 
                d => 
                {
                    // Both branches refuse null or empty text. Spaces alone pass only when
                    // onlyWhiteSpaceCharsAllowed is true.
                    return onlyWhiteSpaceCharsAllowed ? !string.IsNullOrEmpty(FixedText) : !string.IsNullOrWhiteSpace(FixedText);
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>((para) =>
                {
                        PreferencesLogger.Instance.Log("Cancel button clicked on FixedText dialog", string.Empty, Diagnostics.ReportLevelType.Debug);
                        SetDialogResult(para, false);
                });
            }
        }
        #endregion

        #region Private business methods
        /// <summary>
        /// Set dialog result.
        /// </summary>
        /// <param name="paramater">Parameter window passed during SetDialogResult</param>
        /// <param name="dialogresult">Result to set either true or false</param>
        private static void SetDialogResult(object paramater, bool dialogresult)
        {
            Window win = paramater as Window;
            if (win != null)
            {
                win.DialogResult = dialogresult;
            }
        }

        /// <summary>
        /// On button ok check the FixedText set on the dialog for illegal characters
        /// </summary>
        /// <param name="para">Parameter window passed during SetDialogResult</param>
        private void OnButtonOK(object para)
        {
            // Mirrors the constructor check, because regx exists only when illegal characters were
            // given.
            if (!string.IsNullOrEmpty(illegalCharacters))
            {
                if (this.IsTextValid())
                {
                    SetDialogResult(para, true);
                }
                else
                {
                    // The dialog stays open on invalid text so the user can correct it.
                    this.MessageOnInvalidText();
                }
            }
            else
            {
                SetDialogResult(para, true);
            }
        }

        /// <summary>
        /// Check if the FixedText set on the dialog has illegal characters
        /// </summary>
        /// <returns>Valid text: true else false</returns>
        private bool IsTextValid()
        {
            bool isValid = true;

            // A single illegal character anywhere fails the check. For example, "A,B" is refused
            // when "," is illegal.
            RegEx.Match match_illegal = regx.Match(this.FixedText);
            if (match_illegal.Success)
            {
                isValid = false;
            }
            else
            {
                isValid = true;
            }

            return isValid;
        }

        /// <summary>
        /// Show message box on Illegal characters input
        /// </summary>
        private void MessageOnInvalidText()
        {
            // The message lists the raw illegal string, for example ", not allowed".
            string messageToDisplay = string.Format(CultureInfo.CurrentCulture, "{0} not allowed", this.illegalCharacters);
            CustomMessageBox.Show(
                   messageToDisplay,
                   MessageBoxButton.OK,
                   "ValvaRo",
                   MessageBoxIcon.Information);
        }
        #endregion
    }
}
