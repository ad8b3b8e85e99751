/*
 * Backs the message window with the title, message and button visibilities that its markup binds
 * to. The plain constructors hide Yes, No and apply-to-all. The button constructor chains to the
 * plain one and, only for YesNo, shows Yes and No, hides Close and applies the requested
 * apply-to-all visibility. Yes calls Exit with true, while No and Cancel call it with false.
 */
using System.Windows;
using Pellenex.ValvaRo.Collections.Workflow.ViewModel;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    internal class MessageBoxWindowViewModel : WindowViewModel
    {
        public MessageBoxWindowViewModel(Window window, string message, string title) :base(window, title)
        {
            this.Title = title;
            this.Message = message;
            this.IsYesButtonVisible = Visibility.Collapsed;
            this.IsNoButtonVisible = Visibility.Collapsed;
            this.IsApplytoAllVisible = Visibility.Collapsed;
        }

        public MessageBoxWindowViewModel(Window window, string message, bool onTop, string title) : base(window, title)
        {
            this.Title = title;
            this.Message = message;
            this.IsYesButtonVisible = Visibility.Collapsed;
            this.IsNoButtonVisible = Visibility.Collapsed;
            this.IsApplytoAllVisible = Visibility.Collapsed;

            // When onTop is true the message stays above other windows.
            window.Topmost = onTop;
        }
        public MessageBoxWindowViewModel(Window window, string message, MessageBoxButton buttons, string title, Visibility applytoAllVisible)
            : this(window, message, title)
        {
            // Any other button set keeps the plain layout from the chained constructor.
            if (buttons == MessageBoxButton.YesNo)
            {
                this.IsYesButtonVisible = Visibility.Visible;
                this.IsNoButtonVisible = Visibility.Visible;
                this.IsCloseButtonVisible = Visibility.Collapsed;
                this.IsApplytoAllVisible = applytoAllVisible;
            }
        }

        public string Title { get; set; }

        public string Message { get; private set; }

        public Visibility IsYesButtonVisible { get; set; }

        public Visibility IsNoButtonVisible { get; set; }

        /// <summary>
        /// Stays at the enum default, Visible, unless the YesNo case collapses it.
        /// </summary>
        public Visibility IsCloseButtonVisible { get; set; }

        public Visibility IsApplytoAllVisible { get; set; }

        /// <summary>
        /// Not set in this class; CollectionsMessageBox reads it after the dialog closes.
        /// </summary>
        public bool ApplytoAll { get; set; }
        
        protected override void OnYes(object parameter)
        {
            this.Exit(true);
        }

        protected override void OnNo(object parameter)
        {
            this.Exit(false);
        }

        protected override void OnCancel(object parameter)
        {
            this.Exit(false);
        }
    }
}
