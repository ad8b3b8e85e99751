/*
 * Keeps a WinForms options panel, its splitter and a search text box in step with an
 * OptionsUserControlViewModel, and turns typing and option changes into a single Changed event
 * carrying a QueryEventArgs. The constructor wires the text box, splitter and view-model property
 * events. Load then restores the section expansion flags from MMSearchRegistry and subscribes to
 * Options.Changed and Collapsed, and Unload writes the flags back. Typing only updates the pending
 * query's RawQuery and calls Reset on a TimerDelay, whose Tick raises Changed; option changes
 * either reset the same timer or raise Changed at once. One QueryEventArgs instance in
 * searchEventArgs is shared by all these paths, and Load, Unload and every event handler throw
 * ObjectDisposedException after Dispose.
 */
namespace MmSearch
{
    using System;
    using System.Windows.Forms;

    public sealed class OptionsManager : IDisposable
    {
        private readonly OptionsUserControlViewModel optionsViewModel;
        private readonly Panel panel;
        private readonly Splitter splitter;
        /// <summary>
        /// The pending query. It starts as an empty instance, so text typed before any
        /// Options.Changed lands here; Options_Changed replaces it with the sender's own args
        /// object.
        /// </summary>
        private QueryEventArgs searchEventArgs = new QueryEventArgs();
        private TextBox termBox;
        /// <summary>
        /// Collapsed panel width, read once from the panel's MinimumSize. A width equal to it
        /// counts as collapsed, because the expanded flag is computed as width greater than this
        /// value.
        /// </summary>
        private int minWidth;
        /// <summary>
        /// Width restored on expansion. It starts at two thirds of MaximumSize.Width, so 600 gives
        /// 400. It is replaced whenever a splitter move leaves the panel at or above three quarters
        /// of that maximum.
        /// </summary>
        private int expandedWidth = 0;
        #region ================================== Private Controls =====================================
        /// <summary>
        /// Debounces typing: handlers only call Reset on it, and the query is raised from its Tick
        /// handler.
        /// </summary>
        private TimerDelay userInputTimer;
        #endregion
        private bool disposed;

        public OptionsManager(OptionsUserControlViewModel optionsViewModel, Panel panel,
            Splitter splitter, TextBox termBox)
        {
            this.optionsViewModel = optionsViewModel;
            
            this.userInputTimer = new TimerDelay();
            this.userInputTimer.Tick += new EventHandler(this.UserInputTimer_Tick);
            
            this.panel = panel;
            this.splitter = splitter;
            this.termBox = termBox;

            this.minWidth = this.panel.MinimumSize.Width;
            this.expandedWidth = this.panel.MaximumSize.Width * 2 / 3;

            // The subscriptions to the text box, view model and splitter are made here, before
            // Load, so panel width and typing are tracked even before the saved settings are read.
            this.Construct();
        }

        #region ================================= Events ==============================================
        public event EventHandler<QueryEventArgs> Changed;
        #endregion

        #region ============================== Public Methods =========================================
        public void Load()
        {
            this.CheckDisposed();
            // The saved flags are assigned through the view-model setters, so each raises
            // PropertyChanged, and the panel-width handler already runs while loading.
            this.SetSettings();
            // This is attached only after SetSettings has run, so nothing raised on
            // Options.Changed during the restore reaches Options_Changed.
            this.optionsViewModel.Options.Changed += this.Options_Changed;
            this.optionsViewModel.Collapsed += this.Options_Collapsed;
        }

        public void Unload()
        {
            this.CheckDisposed();
            // Persists the current expansion flags; the view model is left as it is and no
            // handlers are removed.
            this.GetSettings();
        }
        #endregion

        #region ============================== IDisposable Members ====================================
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        #region ============================= Private methods =========================================
        /// <summary>
        /// Only the timer is owned and released here; the handlers wired to the shared objects are detached.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.userInputTimer != null)
                {
                    this.userInputTimer.Dispose();
                }

                // Each -= mirrors a += in Construct or Load. Removing a handler that was never
                // added, as when Load was not called, does nothing.
                this.termBox.TextChanged -= this.TermBox_TextChanged;
                this.optionsViewModel.PropertyChanged -= this.OptionsViewModel_PropertyChanged;
                this.splitter.SplitterMoved -= this.OnSplitterMoved;
                this.optionsViewModel.Options.Changed -= this.Options_Changed;
                this.optionsViewModel.Collapsed -= this.Options_Collapsed;

                // Set only on the disposing path; from here on every CheckDisposed call throws.
                this.disposed = true;
            }
        }

        private void Construct()
        {
            this.CheckDisposed();
            this.termBox.TextChanged += this.TermBox_TextChanged;
            this.optionsViewModel.PropertyChanged += this.OptionsViewModel_PropertyChanged;
            this.splitter.SplitterMoved += this.OnSplitterMoved;
        }

        private void SetSettings()
        {
            this.CheckDisposed();
            // Every flag is passed true as ReadKey's second argument. OptionsExpanded is assigned
            // first, so the PropertyChanged handler sets the panel width before the section flags
            // load.
            this.optionsViewModel.OptionsExpanded = MMSearchRegistry.ReadKey("OptionsVisible", true);
            this.optionsViewModel.GeneralExpanded = MMSearchRegistry.ReadKey("GeneralOptions", true);
            this.optionsViewModel.EmailExpanded = MMSearchRegistry.ReadKey("EmailOptions", true);
            this.optionsViewModel.AttachmentExpanded = MMSearchRegistry.ReadKey("AttachmentsOptions", true);
            this.optionsViewModel.OthersExpanded = MMSearchRegistry.ReadKey("OthersOptions", true);
            this.optionsViewModel.TypeExpanded = MMSearchRegistry.ReadKey("typeExpanded", true);
        }

        private void GetSettings()
        {
            this.CheckDisposed();
            OptionsUserControlViewModel optCtrl = this.optionsViewModel;
            // Writes the same six flags SetSettings reads, taking them from the view model as they
            // stand at unload.
            MMSearchRegistry.WriteKey("OptionsVisible", optCtrl.OptionsExpanded);
            MMSearchRegistry.WriteKey("GeneralOptions", optCtrl.GeneralExpanded);
            MMSearchRegistry.WriteKey("EmailOptions", optCtrl.EmailExpanded);
            MMSearchRegistry.WriteKey("AttachmentsOptions", optCtrl.AttachmentExpanded);
            MMSearchRegistry.WriteKey("OthersOptions", optCtrl.OthersExpanded);
            MMSearchRegistry.WriteKey("TypeExpanded", optCtrl.TypeExpanded);
        }

        private void TermBox_TextChanged(object sender, EventArgs e)
        {
            this.CheckDisposed();
            // The sender is cast rather than the termBox field being used, and a sender that is
            // not a TextBox is ignored.
            TextBox termBox = sender as TextBox;

            if (termBox != null)
            {
                string searchText = termBox.Text;

                // Calling Reset on each keystroke leaves raising Changed to UserInputTimer_Tick,
                // so nothing is sent from this handler.
                this.userInputTimer.Reset();
                // Only RawQuery is updated, trimmed. The option fields of the shared args keep
                // whatever the last Options_Changed put there.
                this.searchEventArgs.RawQuery = searchText.Trim();
            }
        }

        private void OnSplitterMoved(object sender, SplitterEventArgs e)
        {
            this.CheckDisposed();
            // Snaps the panel to one of two widths. With MinimumSize 100 and MaximumSize 600: a
            // collapsed panel dragged to 150 jumps to expandedWidth (400 at first) and is marked
            // expanded. Any panel left below 450 snaps to 100 and is marked collapsed, since 100 >
            // 100 is false. A width of 450 or more is kept and becomes the new expandedWidth.
            int panelCtrlWidth = this.panel.Width;

            if (!this.optionsViewModel.OptionsExpanded && panelCtrlWidth > this.minWidth)
            {
                panelCtrlWidth = this.expandedWidth;
                this.panel.Width = panelCtrlWidth;
                // Setting OptionsExpanded raises PropertyChanged, whose handler applies the same
                // width again.
                this.optionsViewModel.OptionsExpanded = panelCtrlWidth > this.minWidth;
                return;
            }
            
            // The threshold is three quarters of the maximum, which is above the initial
            // two-thirds expandedWidth. An expanded panel that a splitter move leaves at that
            // initial width therefore also snaps to minWidth here.
            if (panelCtrlWidth < (this.panel.MaximumSize.Width * 3 / 4))
            {
                panelCtrlWidth = this.minWidth;
                this.panel.Width = panelCtrlWidth;
                this.optionsViewModel.OptionsExpanded = panelCtrlWidth > this.minWidth;
                return;
            }

            // Reached only for a width at or above the threshold; it is remembered for the next
            // expansion.
            this.expandedWidth = this.panel.Width;
        }
        #endregion

        #region ================================= Event Subscriptions =================================
        private void OptionsViewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            this.CheckDisposed();
            // Any property change reapplies the width, not only OptionsExpanded. For example, a
            // GeneralExpanded change while expanded sets the panel back to expandedWidth.
            this.panel.Width = this.optionsViewModel.OptionsExpanded ? this.expandedWidth : this.minWidth;
        }

        private void Options_Changed(object sender, QueryEventArgs e)
        {
            this.CheckDisposed();
            // The sender's args object itself is kept, so the trim and the clearing below change
            // the instance the sender raised.
            this.searchEventArgs = e;
            this.searchEventArgs.RawQuery = this.termBox.Text.Trim();

            // While the panel is collapsed, refinements still set in Options are blanked before
            // the query goes out.
            if (!this.optionsViewModel.OptionsExpanded)
            {
                this.IgnoreRefinements();
            }

            // ResetTimer defers the search to the timer, the same path typing takes; otherwise
            // Changed is raised immediately.
            if (e.ResetTimer)
            {
                this.userInputTimer.Reset();
                return;
            }

            this.RaiseQuickSearch();
        }

        private void Options_Collapsed(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.optionsViewModel.OptionsExpanded = false;
        }

        private void UserInputTimer_Tick(object sender, EventArgs e)
        {
            this.CheckDisposed();
            this.RaiseQuickSearch();
        }
        #endregion

        #region ================================= Private methods =====================================
        private void RaiseQuickSearch()
        {
            this.CheckDisposed();
            // Subscribers receive the shared args instance, not a copy.
            this.Changed?.Invoke(this, this.searchEventArgs);
        }

        private void IgnoreRefinements()
        {
            // Blanks the text, date, file, attachment, size, type and location refinements on the
            // shared args.
            this.searchEventArgs.Subject = string.Empty;
            this.searchEventArgs.Body = string.Empty;
            this.searchEventArgs.From = string.Empty;
            this.searchEventArgs.To = string.Empty;
            this.searchEventArgs.Cc = string.Empty;
            this.searchEventArgs.Comments = string.Empty;

            // BetweenFirst is cleared only when Options.AllItems is set, so otherwise the first
            // bound survives a collapse, while BetweenSecond is always cleared.
            if (this.optionsViewModel.Options.AllItems)
            {
                this.searchEventArgs.BetweenFirst = string.Empty;
            }

            this.searchEventArgs.BetweenSecond = string.Empty;
            this.searchEventArgs.FileName = string.Empty;
            this.searchEventArgs.AttachmentsContains = AttachmentsType.Blank;
            this.searchEventArgs.Attachments = string.Empty;
            // A range of 0 to long.MaxValue leaves the size filter open.
            this.searchEventArgs.MinSize = 0;
            this.searchEventArgs.MaxSize = long.MaxValue;
            this.searchEventArgs.MessageType = MessageType.AllTypes;
            this.searchEventArgs.AppointmentLocation = string.Empty;
        }

        private void CheckDisposed()
        {
            if (this.disposed)
            {
                throw new ObjectDisposedException(this.GetType().FullName);
            }
        }
        #endregion
    }
}
