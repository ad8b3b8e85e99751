/*
 * Bindable state and commands for one tab of the find and replace dialog. Index 0 sets up a Find
 * tab with the replace controls hidden, and index 1 sets up a Replace tab. Each command passes the
 * current FindText, ReplaceText, Matchcase and CurrentOption to the given FindAndReplaceTabModel,
 * which keeps the search position between presses. Every search or replace command is enabled only
 * while FindText is non-empty.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Pellenex.ValvaRo.Collections.Utilities;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    public class FindAndReplaceTabViewModel : BindableObject
    {
        private Visibility replaceVisibility;
        private string header;
        private FindAndReplaceTabModel model;
        private string findText;
        private string replaceText;
        private bool matchcase;
        private int index;
        private EditorColumns currentoption;

        public FindAndReplaceTabViewModel(int index, FindAndReplaceTabModel model)
        {
            this.index = index;
            // SetControls sets only Header and ReplaceVisibility. Any index other than 0 or 1
            // leaves Header null and ReplaceVisibility at its default, Visible.
            this.SetControls(index);
            this.model = model;
            // New tabs search both columns until the user picks one.
            this.CurrentOption = EditorColumns.Both;
            // Starting with an empty string rather than null means a replace with no text typed
            // removes each match.
            this.ReplaceText = string.Empty;
        }

        /// <summary>
        /// Each setter raises PropertyChanged with its own name so the bound controls refresh.
        /// </summary>
        public EditorColumns CurrentOption
        {
            get
            {
                return this.currentoption;
            }

            set
            {
                this.currentoption = value;
                RaisePropertyChanged("CurrentOption");
            }
        }

        public bool Matchcase
        {
            get
            {
                return this.matchcase;
            }

            set
            {
                this.matchcase = value;
                RaisePropertyChanged("Matchcase");
            }
        }

        public string Header
        {
            get
            {
                return this.header;
            }

            set
            {
                this.header = value;
                RaisePropertyChanged("Header");
            }
        }

        public Visibility ReplaceVisibility
        {
            get
            {
                return this.replaceVisibility;
            }

            set
            {
                this.replaceVisibility = value;
                RaisePropertyChanged("ReplaceVisibility");
            }
        }

        public string FindText
        {
            get
            {
                return this.findText;
            }

            set
            {
                this.findText = value;
                RaisePropertyChanged("FindText");
            }
        }

        public string ReplaceText
        {
            get
            {
                return this.replaceText;
            }

            set
            {
                this.replaceText = value;
                RaisePropertyChanged("ReplaceText");
            }
        }

        public ICommand ButtonReplaceAll
        {
            get
            {
                // A new command is made on each read. Its enable check keeps an empty search text
                // from reaching the model.
                return new RelayCommand<object>(e => this.model.ReplaceAll(this.FindText, this.ReplaceText, this.Matchcase, this.CurrentOption), e => !string.IsNullOrEmpty(this.FindText));
            }
        }

        public ICommand ButtonReplace
        {
            get
            {
                // The first press only finds a hit, and later presses replace the current hit
                // before finding the next one.
                return new RelayCommand<object>(e => this.model.Replace(this.FindText, this.ReplaceText, this.Matchcase, this.CurrentOption), e => !string.IsNullOrEmpty(this.FindText));
            }
        }

        public ICommand ButtonFindAll
        {
            get
            {
                return new RelayCommand<object>(e => this.model.FindAll(this.FindText, this.Matchcase, this.CurrentOption), e => !string.IsNullOrEmpty(this.FindText));
            }
        }

        public ICommand ButtonFindNext
        {
            get
            {
                return new RelayCommand<object>(e => this.model.FindNext(this.FindText, this.Matchcase, this.CurrentOption), e => !string.IsNullOrEmpty(this.FindText));
            }
        }

        public ICommand ButtonClose
        {
            get
            {
                // Close has no enable condition and closes the window the model was given.
                return new RelayCommand<object>(e => this.model.Close());
            }
        }

        private void SetControls(int index)
        {
            if (index == 0)
            {
                // Hidden rather than Collapsed keeps the space of the replace controls, so the
                // Find and Replace tabs share one layout.
                this.ReplaceVisibility = Visibility.Hidden;
                this.Header = "Find";
            }
            else if (index == 1)
            {
                this.ReplaceVisibility = Visibility.Visible;
                this.Header = "Replace";
            }
        }
    }
}
