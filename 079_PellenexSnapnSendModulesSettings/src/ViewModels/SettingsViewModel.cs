/*
 * Holds editable copies of the disk-cache limits, the software-rendering flag and the snap delay,
 * seeded from Settings.Default when the object is built. Every PropertyChanged event reaches the
 * constructor's handler, which re-queries the Apply command, so Apply is enabled only while some
 * copy differs from its stored value. Apply writes the copies back, tells other view models when
 * the delay changed, and asks for a restart when the rendering flag flipped. The two size setters
 * keep both size warnings in step.
 */
using System;
using System.ComponentModel;
using Microsoft.Practices.Composite.Presentation.Commands;
using Pellenex.SnapnSend.Infrastructure.GlobalEnums;
using System.IO;
using Pellenex.SnapnSendLib;
using Pellenex.SnapnSend.Infrastructure.Properties;
using System.Windows;
using System.Reflection;
using System.Windows.Forms;
using Pellenex.SnapnSendLib.Services;
using Pellenex.SnapnSendLib.ViewModel;

namespace Pellenex.SnapnSend.Modules.Settings.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private IMessageService _messageService;

        /// <summary>
        /// Field initializers read Settings.Default once, at construction, so later changes to the
        /// stored settings do not reach an existing instance.
        /// </summary>
        private DiskCacheLimitType _snapCacheLimitType = Infrastructure.Properties.Settings.Default.SnapCacheLimitType;
        private DiskCacheLimitType _markupCacheLimitType = Infrastructure.Properties.Settings.Default.MarkupCacheLimitType;
        /// <summary>
        /// Starts hidden whatever the stored markup size is; only the two size setters change it.
        /// </summary>
        private Visibility markupLimitWarningVisibility = Visibility.Hidden;
        private TimeSpan _snapCacheLimitTimeSpan = Infrastructure.Properties.Settings.Default.SnapCacheLimitTimeSpan;
        private TimeSpan _markupCacheLimitTimeSpan = Infrastructure.Properties.Settings.Default.MarkupCacheLimitTimeSpan;
        private long _snapCacheLimitSize = Infrastructure.Properties.Settings.Default.SnapCacheLimitSize;
        private Visibility snapLimitWarningVisibility = Visibility.Hidden;
        private long _markupCacheLimitSize = Infrastructure.Properties.Settings.Default.MarkupCacheLimitSize;
        private bool _forceSoftwareRendering = Infrastructure.Properties.Settings.Default.ForceSoftwareRendering;
        /// <summary>
        /// Choices offered for SelectedTime; the setter does not check that a value is one of them.
        /// </summary>
        private int[] delayOptions = { 2, 4, 6, 8, 10 };
        private int selectedTime;

        private DelegateCommand<object> _applyCommand;
        private DelegateCommand<object> _helpCommand;

        public SettingsViewModel(IMessageService messageService)
        {
            this._messageService = messageService;

            // Attached before SelectedTime is set below, so any change event that assignment
            // raises already reaches the handler.
            this.PropertyChanged += OnPropertyChanged;
            // Set through the property rather than the field, unlike the other values, which the
            // field initializers seed.
            SelectedTime = Infrastructure.Properties.Settings.Default.SnapDelayTime;
        }

        public DiskCacheLimitType SnapCacheLimitType
        {
            get { return this._snapCacheLimitType; }
            set
            {
                this._snapCacheLimitType = value;
                this.OnPropertyChanged("SnapCacheLimitType");
            }
        }

        public DiskCacheLimitType MarkupCacheLimitType
        {
            get { return this._markupCacheLimitType; }
            set
            {
                this._markupCacheLimitType = value;
                this.OnPropertyChanged("MarkupCacheLimitType");
            }
        }

        public Visibility MarkupLimitWarningVisibility
        {
            get
            {
                return markupLimitWarningVisibility;
            }
            set
            {
                markupLimitWarningVisibility = value;
                this.OnPropertyChanged("MarkupLimitWarningVisibility");
            }
        }

        public TimeSpan SnapCacheLimitTimeSpan
        {
            get { return this._snapCacheLimitTimeSpan; }
            set
            {
                this._snapCacheLimitTimeSpan = value;
                this.OnPropertyChanged("SnapCacheLimitTimeSpan");
            }
        }

        public TimeSpan MarkupCacheLimitTimeSpan
        {
            get { return this._markupCacheLimitTimeSpan; }
            set
            {
                this._markupCacheLimitTimeSpan = value;
                this.OnPropertyChanged("MarkupCacheLimitTimeSpan");
            }
        }

        public long SnapCacheLimitSize
        {
            get { return this._snapCacheLimitSize; }
            set
            {
                // Both warnings show when either cache limit exceeds 2147483648 bytes, so
                // 3000000000 here shows them even if the markup limit is small.
                if (value > (long) 2147483648 || MarkupCacheLimitSize > (long) 2147483648)
                {
                    // The limit is exclusive: 2147483648 itself leaves both warnings hidden, while
                    // 2147483649 shows both.
                    SnapLimitWarningVisibility = MarkupLimitWarningVisibility = Visibility.Visible;
                }
                else
                {
                    SnapLimitWarningVisibility = MarkupLimitWarningVisibility = Visibility.Hidden;
                }
                // The warnings are worked out before the field is stored, and the value is not
                // clamped, so an over-limit size is kept and can still be applied.
                this._snapCacheLimitSize = value;
                this.OnPropertyChanged("SnapCacheLimitSize");
            }
        }

        public Visibility SnapLimitWarningVisibility
        {
            get { return snapLimitWarningVisibility; }
            set
            {
                snapLimitWarningVisibility = value;
                this.OnPropertyChanged("SnapLimitWarningVisibility");
            }
        }

        public long MarkupCacheLimitSize
        {
            get { return this._markupCacheLimitSize; }
            set
            {
                // Mirrors the snap check: either limit above 2147483648 shows both warnings,
                // computed against the snap limit already stored.
                if (value > (long) 2147483648 || SnapCacheLimitSize > (long) 2147483648)
                {
                    MarkupLimitWarningVisibility = SnapLimitWarningVisibility = Visibility.Visible;
                }
                else
                {
                    MarkupLimitWarningVisibility = SnapLimitWarningVisibility = Visibility.Hidden;
                }
                this._markupCacheLimitSize = value;
                this.OnPropertyChanged("MarkupCacheLimitSize");
            }
        }

        public bool ForceSoftwareRendering
        {
            get { return this._forceSoftwareRendering; }
            set
            {
                this._forceSoftwareRendering = value;
                this.OnPropertyChanged("ForceSoftwareRendering");
            }
        }

        /// <summary>
        /// Every read returns the same array instance.
        /// </summary>
        public int[] DelayOptions
        {
            get { return delayOptions; }
        }

        public int SelectedTime
        {
            get
            {
                return selectedTime;
            }
            set
            {

                this.selectedTime = value;
                this.OnPropertyChanged("SelectedTime");
            }
        }

        #region Commands

        /// <summary>
        /// Created on first read; the property-change handler and Apply_Execute both read this
        /// property, so whichever runs first builds the command from Apply_Execute and
        /// Apply_CanExecute.
        /// </summary>
        public DelegateCommand<object> ApplyCommand
        {
            get
            {
                if (this._applyCommand == null)
                {
                    this._applyCommand = new DelegateCommand<object>(Apply_Execute, Apply_CanExecute);
                }
                return this._applyCommand;
            }
        }

        /// <summary>
        /// Writes every edited value into Settings.Default and then re-queries CanExecute, which
        /// now finds each pair equal and returns false, disabling Apply until the next edit.
        /// </summary>
        private void Apply_Execute(object parameter)
        {
            // Must be read before the rendering flag is overwritten below; afterwards both sides
            // would be equal and the restart message could never show.
            bool requireRestart = Infrastructure.Properties.Settings.Default.ForceSoftwareRendering != this.ForceSoftwareRendering;
           
            Infrastructure.Properties.Settings.Default.SnapCacheLimitType = this.SnapCacheLimitType;
            Infrastructure.Properties.Settings.Default.SnapCacheLimitSize = this.SnapCacheLimitSize;
            Infrastructure.Properties.Settings.Default.SnapCacheLimitTimeSpan = this.SnapCacheLimitTimeSpan;
            Infrastructure.Properties.Settings.Default.MarkupCacheLimitType = this.MarkupCacheLimitType;
            Infrastructure.Properties.Settings.Default.MarkupCacheLimitSize = this.MarkupCacheLimitSize;
            Infrastructure.Properties.Settings.Default.MarkupCacheLimitTimeSpan = this.MarkupCacheLimitTimeSpan;
            Infrastructure.Properties.Settings.Default.ForceSoftwareRendering = this.ForceSoftwareRendering;
            // Compared before the store, so the messenger sends the new delay only when it really
            // changed: with 4 stored and 6 selected, 6 is sent and then stored.
            if (SelectedTime != Infrastructure.Properties.Settings.Default.SnapDelayTime)
            {
                ViewModelCommunication.Messenger.NotifyColleagues(ViewModelCommunication.TimerChanged, SelectedTime);
                Infrastructure.Properties.Settings.Default.SnapDelayTime = SelectedTime;
            }
           
            if (requireRestart)
            {
                // The user is told through the injected message service; the new flag is already
                // stored above.
                this._messageService.ShowMessage(Infrastructure.Properties.Resources.Message_RequireApplicationRestart);
            }

            // Needed because assigning Settings.Default raises no change event on this view model,
            // so without it Apply would stay enabled after applying.
            this.ApplyCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// True when any of the eight edited values differs from its stored counterpart; for
        /// example, SelectedTime 6 against a stored 4 enables Apply, and setting it back to 4
        /// disables it on the next re-query.
        /// </summary>
        private bool Apply_CanExecute(object parameter)
        {
            return (Infrastructure.Properties.Settings.Default.SnapCacheLimitType != this.SnapCacheLimitType ||
                   Infrastructure.Properties.Settings.Default.SnapCacheLimitSize != this.SnapCacheLimitSize ||
                   Infrastructure.Properties.Settings.Default.SnapCacheLimitTimeSpan != this.SnapCacheLimitTimeSpan ||
                   Infrastructure.Properties.Settings.Default.MarkupCacheLimitType != this.MarkupCacheLimitType ||
                   Infrastructure.Properties.Settings.Default.MarkupCacheLimitSize != this.MarkupCacheLimitSize ||
                   Infrastructure.Properties.Settings.Default.MarkupCacheLimitTimeSpan != this.MarkupCacheLimitTimeSpan ||
                   Infrastructure.Properties.Settings.Default.ForceSoftwareRendering != this.ForceSoftwareRendering ||
                   Infrastructure.Properties.Settings.Default.SnapDelayTime != this.SelectedTime
                     );
        }

        /// <summary>
        /// Built without a CanExecute delegate, so Help is always available.
        /// </summary>
        public DelegateCommand<object> HelpCommand
        {
            get
            {
                if (_helpCommand == null)
                    _helpCommand = new DelegateCommand<object>(Help_Execute);
                return _helpCommand;
            }
        }

        #endregion //Commands

        /// <summary>
        /// Ignores which property changed: any change re-queries Apply's CanExecute, which rechecks
        /// all eight values.
        /// </summary>
        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            this.ApplyCommand.RaiseCanExecuteChanged();
        }

        private void Help_Execute(object parameter)
        {
            // The help file is looked for in the executing assembly's folder, not the working
            // directory; the third argument to ShowHelp picks the topic page to open.
            string strHelpFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) +
            Path.DirectorySeparatorChar + "ValvaRo.chm";
            Help.ShowHelp(null, strHelpFile, "H_Snap_n_Send_Settings.htm");
        }
    }
}
