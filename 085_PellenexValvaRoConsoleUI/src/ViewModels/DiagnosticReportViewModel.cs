/*
 * Backs a diagnostic report form whose check boxes record which areas have a problem, whether it
 * happens all the time or intermittently (with a date), and which machines it affects. Some
 * setters drive other properties: choosing all the time disables the date, ticking Other enables
 * its text box, and setting a date marks the problem intermittent. The create command is enabled
 * only when every group has an answer. Running it writes the answers to a text file in the temp
 * folder, logs a timestamped line, queues the static CreateDiagnosticReportsEvent on the UI
 * dispatcher and raises CloseWindowevent.
 */
using Pellenex.ValvaRo.ConsoleUI.Model;
using System;
using System.Windows.Input;

namespace Pellenex.ValvaRo.ConsoleUI.ViewModels
{
    public class DiagnosticReportViewModel : Utilities.NotifyChange
    {
        #region Members

        /// <summary>
        /// Problem-area flags, one per check box. At least one of these or Other must be set before
        /// a report can be created.
        /// </summary>
        private bool backupRestore;

        private bool search;

        private bool attachments;

        private bool filing;

        private bool dropFolders;

        private bool collections;

        private bool locations;

        private bool startingOutlook;

        private bool exitingOutlook;

        /// <summary>
        /// Occurrence flags. Either Intermittent or Allthetime must be set before a report can be
        /// created.
        /// </summary>
        private bool intermittent;


        private bool allthetime;

        /// <summary>
        /// Affects flags. One of the three must be set; when several are set, AffectSelected
        /// reports the first in the order just this machine, multiple machines, not sure.
        /// </summary>
        private bool justthismachine;

        private bool multipleMachines;

        private bool affectsnotsure;


        private string additionalInformation;

        /// <summary>
        /// Holds the problem list that ProblemsSelected builds by concatenation.
        /// </summary>
        private string problems;

        private DateTime dateTimeofOccurence;

        private string otherText;

        private bool other;

        private bool preferences;

        /// <summary>
        /// Drives the enabled state of the Other text box and follows the Other flag.
        /// </summary>
        private bool isEnabledText;

        /// <summary>
        /// True while the create command is disabled, so a tooltip can explain that choices are
        /// missing.
        /// </summary>
        private bool toolTipEnabled;

        private bool isEnabledDateTime;

        #endregion

        #region Constructors

        public DiagnosticReportViewModel()
        {
            // The date picker starts enabled because Allthetime starts false. Date drops the time
            // part, so the default is midnight today. These fields are assigned directly, so the
            // default date does not set Intermittent.
            this.isEnabledDateTime = true;
            this.dateTimeofOccurence = System.DateTime.Now.Date;

        }

        #endregion


        #region Events

        /// <summary>
        /// Raised by both the cancel command and the create command so that listeners can close the
        /// form.
        /// </summary>
        public event EventHandler CloseWindowevent;

        /// <summary>
        /// Static, so subscribers need no reference to this instance. It is raised with this
        /// instance as sender after the report text file has been written.
        /// </summary>
        public static event EventHandler CreateDiagnosticReportsEvent;

        #endregion


        #region Properties

        public bool BackupRestore
        {
            get { return this.backupRestore; }
            set
            {
                this.backupRestore = value;
                this.OnPropertyChanged("BackupRestore");
            }
        }

        public bool Search
        {
            get { return this.search; }
            set
            {
                this.search = value;
                this.OnPropertyChanged("Search");
            }
        }

        public bool Attachments
        {
            get { return this.attachments; }
            set
            {
                this.attachments = value;
                this.OnPropertyChanged("Attachments");
            }
        }

        public bool Filing
        {
            get { return this.filing; }
            set
            {
                this.filing = value;
                this.OnPropertyChanged("Filing");
            }
        }

        public bool DropFolders
        {
            get { return this.dropFolders; }
            set
            {
                this.dropFolders = value;
                this.OnPropertyChanged("DropFolders");
            }
        }

        public bool Collections
        {
            get { return this.collections; }
            set
            {
                this.collections = value;
                this.OnPropertyChanged("Collections");
            }
        }

        public bool Locations
        {
            get { return this.locations; }
            set
            {
                this.locations = value;
                this.OnPropertyChanged("Locations");
            }
        }

        public bool StartingOutlook
        {
            get { return this.startingOutlook; }
            set
            {
                this.startingOutlook = value;
                this.OnPropertyChanged("StartingOutlook");
            }
        }

        public bool ExitingOutlook
        {
            get { return this.exitingOutlook; }
            set
            {
                this.exitingOutlook = value;
                this.OnPropertyChanged("ExitingOutlook");
            }
        }

        public bool Preferences
        {
            get { return this.preferences; }
            set
            {
                this.preferences = value;
                this.OnPropertyChanged("Preferences");
            }
        }


        public bool Intermittent
        {
            get { return this.intermittent; }
            set
            {
                this.intermittent = value;
                this.OnPropertyChanged("Intermittent");
            }
        }

        public bool Allthetime
        {
            get { return this.allthetime; }
            set
            {
                this.allthetime = value;
                // Assigning through IsEnabledDateTime rather than the field raises its change
                // notification, so the date picker disables while all the time is chosen.
                if (value == true)
                {
                    this.IsEnabledDateTime = false;
                }
                else
                {
                    this.IsEnabledDateTime = true;
                }
                this.OnPropertyChanged("Allthetime");
            }
        }



        public bool JustthisMachine
        {
            get { return this.justthismachine; }
            set
            {
                this.justthismachine = value;
                this.OnPropertyChanged("JustthisMachine");
            }
        }

        public bool MultipleMachines
        {
            get { return this.multipleMachines; }
            set
            {
                this.multipleMachines = value;
                this.OnPropertyChanged("MultipleMachines");
            }
        }

        public bool Affectsnotsure
        {
            get { return this.affectsnotsure; }
            set
            {
                this.affectsnotsure = value;
                this.OnPropertyChanged("Affectsnotsure");
            }
        }




        public string OtherText
        {
            get { return this.otherText; }
            set
            {
                this.otherText = value;
                this.OnPropertyChanged("OtherText");
            }
        }

        public bool IsEnabledText
        {
            get { return this.isEnabledText; }
            set
            {
                this.isEnabledText = value;
                this.OnPropertyChanged("IsEnabledText");
            }
        }

        public bool Other
        {
            get { return this.other; }
            set
            {
                this.other = value;
                // The Other text box is enabled exactly while Other is ticked. Unticking keeps any
                // typed text, which ProblemsSelected uses only while Other is set.
                if (this.other == true)
                {
                    this.IsEnabledText = true;
                }
                else
                {
                    this.IsEnabledText = false;
                }
                this.OnPropertyChanged("Other");
            }
        }



        public string AdditionalInformation
        {
            get { return this.additionalInformation; }
            set
            {
                this.additionalInformation = value;
                this.OnPropertyChanged("AdditionalInformation");
            }
        }


        public bool ToolTipEnabled
        {
            get
            {
                return this.toolTipEnabled;
            }

            set
            {
                this.toolTipEnabled = value;
                this.OnPropertyChanged("Tooltipenabled");
            }
        }


        public DateTime DateTimeofOccurence
        {
            get { return this.dateTimeofOccurence; }
            set
            {
                this.dateTimeofOccurence = value;
                // Choosing a date implies the problem is intermittent, so the flag is set through
                // its property and its change is raised for the bound control.
                this.Intermittent = true;
                this.OnPropertyChanged("DateTimeofOccurence");
            }
        }


        public bool IsEnabledDateTime
        {
            get
            {
                return this.isEnabledDateTime;
            }

            set
            {
                this.isEnabledDateTime = value;
                this.OnPropertyChanged("IsEnabledDateTime");
            }
        }

        #endregion

        #region Commands

        public ICommand CancelCommand
        {
            get
            {
                // A new command is built on each read. The parameter is ignored, and only
                // CloseWindowevent subscribers are told.
                return new Utilities.RelayCommand<dynamic>(e => this.OnCancel(this.CloseWindowevent));
            }
        }

        public ICommand CreateDiagnosticReportsCommand
        {
            get
            {
                return new Utilities.RelayCommand<dynamic>(e =>
                {
                    // The text file is written synchronously here, before the report event is even
                    // queued.
                    Manager.ShiftToSessionLogTab();
                    this.WriteTextFile();
                    // The prefix is the local time in 24-hour form; for example, 14:05:09 gives
                    // "(14:05:09) " in front of the message text.
                    string timestamp = string.Format("({0:HH:mm:ss}) {1}", DateTime.Now, Text.dashboard.GatherthingLogData);
                    Manager.Log(timestamp);
                    // BeginInvoke at Background priority runs the event only after this handler
                    // returns and higher-priority dispatcher work is done. As a result,
                    // CloseWindowevent on the next line is raised before any report handler runs.
                    Manager.uniqueConsoleUIInstance.Dispatcher.BeginInvoke(
                        new Action(() =>
                            this.OnButtonPress(DiagnosticReportViewModel.CreateDiagnosticReportsEvent)),
                                       System.Windows.Threading.DispatcherPriority.Background, null);
                    this.OnCancel(this.CloseWindowevent);

                },
                                        e =>
                                        {
                                            // CanExecute also sets ToolTipEnabled, so the tooltip
                                            // shows exactly while the button is disabled.
                                            if (this.IsCreateDiagnosticReportbuttonenabled() == true)
                                            {
                                                this.ToolTipEnabled = false;
                                                return true;
                                            }
                                            else
                                            {
                                                this.ToolTipEnabled = true;
                                                return false;
                                            }
                                        });
            }
        }




        #endregion

        #region Methods

        private void OnCancel(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Reads UserName from the current user's registry key below. When the key is absent,
        /// OpenSubKey returns null and the NullReferenceException is shown in a message box,
        /// leaving the empty string. When the key exists but the value is missing, the false
        /// default turns into "False".
        /// </summary>
        private string UserInfo()
        {
            string reportedby = string.Empty;
            try
            {
                Microsoft.Win32.RegistryKey subkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo", true);
                reportedby = subkey.GetValue("UserName", false).ToString();
            }
            catch (NullReferenceException nullexcep)
            {
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(nullexcep.ToString(), "ValvaRo",
                Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
            }

            return reportedby;
        }

        private bool IsCreateDiagnosticReportbuttonenabled()
        {
            // Needs one answer from each group: an affects choice, an occurrence choice and at
            // least one problem area (Other counts even without text). For example, Search +
            // Intermittent + JustthisMachine enables the button, but Search + Intermittent alone
            // does not.
            if ((this.MultipleMachines || this.Affectsnotsure || this.JustthisMachine) && (this.Allthetime || this.Intermittent) &&
                        (this.StartingOutlook == true || this.Search == true || this.Collections == true || this.Locations == true
                        || this.Filing == true || this.Attachments == true || this.DropFolders == true || this.Other == true || this.ExitingOutlook == true || this.BackupRestore == true || this.Preferences == true))
                return true;
            else
                return false;
        }

        private void WriteTextFile()
        {

            try
            {
                // Overwrites the same file in the user's temp folder on each create, because
                // append is false.
                System.IO.StreamWriter user = new System.IO.StreamWriter(System.IO.Path.GetTempPath() + "\\UserDescription.txt", false);
                string changelines = Environment.NewLine + Environment.NewLine;
                user.WriteLine();
                // Each answer is followed by WriteLine's own newline plus two more, leaving blank
                // lines between sections.
                user.WriteLine(Properties.Resources.Reportedby + " " + this.UserInfo() + changelines);

                user.WriteLine(Properties.Resources.Problem);
                // ProblemsSelected leaves a trailing comma after trimming its space, and
                // TrimEnd(',') removes it; for example, "Filing, Search," becomes "Filing,
                // Search".
                user.WriteLine(this.ProblemsSelected().TrimEnd(',') + changelines);

                user.WriteLine(Properties.Resources.Occurence);
                user.WriteLine(this.Occurenceselected() + changelines);

                user.WriteLine(Properties.Resources.Affects);
                user.WriteLine(this.AffectSelected() + changelines);

                user.WriteLine(Properties.Resources.AddInfo);
                user.WriteLine(this.AdditionalInformation + changelines);

                user.Close();
            }
            catch (System.IO.IOException ex)
            {
                // Only IOException is caught and shown in full. Any other exception leaves the
                // method and propagates to the command.
                Pellenex.Wpf.Themes.CustomControls.MessageBox.CustomMessageBox.Show(ex.ToString(), "ValvaRo",
                Pellenex.Wpf.Themes.CustomControls.MessageBox.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Invokes the handler read from the static event when the dispatcher ran the queued
        /// action, passing this instance as sender. With no subscribers, nothing happens.
        /// </summary>
        private void OnButtonPress(EventHandler handler)
        {
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Intermittent wins if both occurrence flags are set. The date uses DateTime.ToString with
        /// the current culture, so it includes midnight as the time when the default date is kept.
        /// </summary>
        private string Occurenceselected()
        {
            if (this.Intermittent)
            {
                return "Intermittent" + " (" + this.DateTimeofOccurence.ToString() + ")";
            }
            else
                return "All the time";
        }

        /// <summary>
        /// Checks the flags in a fixed order, so JustthisMachine wins over MultipleMachines.
        /// Anything else, including no choice at all, reads as Not sure.
        /// </summary>
        private string AffectSelected()
        {
            if (this.JustthisMachine)
            {
                return "Just this machine";
            }
            else if (this.MultipleMachines)
            {
                return "Multiple Machines";
            }
            else
                return "Not sure";
        }


        /// <summary>
        /// Appends each ticked area in a fixed order (not the order of ticking), with ", " after
        /// each. Other adds its text after "- " when text is present; for example, Other with
        /// "sync" gives "Other- sync, ". The create command runs only with at least one area
        /// ticked, so problems is non-null by the time of the trim.
        /// </summary>
        private string ProblemsSelected()
        {
            if (this.StartingOutlook)
            {
                this.problems = this.problems + "StartingOutlook" + ", ";
            }
            if (this.Locations)
            {
                this.problems = this.problems + "Locations" + ", ";
            }
            if (this.ExitingOutlook)
            {
                this.problems = this.problems + "ExitingOutlook" + ", ";
            }
            if (this.Collections)
            {
                this.problems = this.problems + "Collections" + ", ";
            }
            if (this.Filing)
            {
                this.problems = this.problems + "Filing" + ", ";
            }
            if (this.Attachments)
            {
                this.problems = this.problems + "Attachments" + ", ";
            }
            if (this.Search)
            {
                this.problems = this.problems + "Search" + ", ";
            }
            if (this.Preferences)
            {
                this.problems = this.problems + "Preferences" + ", ";
            }
            if (this.DropFolders)
            {
                this.problems = this.problems + "Drop Folders" + ", ";
            }
            if (this.BackupRestore)
            {
                this.problems = this.problems + "Backup & Restore" + ", ";
            }
            if (this.Other)
            {
                if (!string.IsNullOrEmpty(this.OtherText))
                {
                    this.problems = this.problems + "Other" + "- " + OtherText + ", ";
                }
                else
                    this.problems = this.problems + "Other" + ", ";
            }

            // Trims only the final space, leaving the trailing comma for the caller to strip.
            this.problems = this.problems.TrimEnd(' ');
            return this.problems;

        }





        #endregion
    }
}
