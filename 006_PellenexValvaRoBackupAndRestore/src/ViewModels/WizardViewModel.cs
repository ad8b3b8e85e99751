/*
 * Runs the four-page wizard: a process check, the backup-or-restore choice, a folder or file page,
 * and a progress page. Both page lists share the same objects at positions 0, 1 and 3 and differ
 * only at position 2, and Pages picks a list from the current choice. Moving onto the last page
 * broadcasts the run message with the wizard model's FileData, and Next on the last page asks the
 * window to close without a prompt. Navigation also comes in as mediator messages, and every page
 * change refreshes the title from the mode and index.
 */
namespace Pellenex.ValvaRo.BackupAndRestore.ViewModels
{
    using Pellenex.ValvaRo.BackupAndRestore.Logger;
    using Pellenex.ValvaRo.BackupAndRestore.Model;
    using static Pellenex.ValvaRo.BackupAndRestore.Model.Communicator;
    using Pellenex.ValvaRo.BackupAndRestore.Properties;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Input;
    using Pellenex.ValvaRo.BackupAndRestore.Enums;

    public class WizardViewModel : NotifyChange, IDisposable
    {
        private ReadOnlyCollection<BaseViewModel> exportPages;
        private ReadOnlyCollection<BaseViewModel> importPages;
        private BaseViewModel currentPage;
        private CheckRunningProcessesViewModel checkRunningProcessesViewModel;
        private ChooseOptionViewModel chooseOptionViewModel;
        private BRProgressViewModel brProgressViewModel;
        private SelectFolderViewModel selectFolderViewModel;
        private SelectFileViewModel selectFileViewModel;
        private int currentpageIndex;
        private WizardModel wizardModel;
        private string title;
        private bool disposed;

        public WizardViewModel()
        {
            this.wizardModel = new WizardModel();
            this.CreatePages();
            // The check page is skipped, starting at index 1, when the check reports that the
            // processes are already closed.
            this.currentpageIndex = this.checkRunningProcessesViewModel.CheckIfProcessesAreClosed() == true ? 1 : 0;
            // The index is set before CurrentPage because the setter's title update reads
            // currentpageIndex.
            this.CurrentPage = this.Pages[this.currentpageIndex];
            BackupAndRestoreCommunicator.Register(MediatorMessage.GoToPreviousPage, this.GoToPreviousPage);
            BackupAndRestoreCommunicator.Register(MediatorMessage.GoToNextPage, this.GoToNextPage);
        }

        public BaseViewModel CurrentPage
        {
            get
            {
                return this.currentPage;
            }

            // Callers must update currentpageIndex before assigning here, since UpdateTitle reads
            // the index and not the page.
            private set
            {
                if (value != this.currentPage)
                {
                    this.currentPage = value;
                    this.OnPropertyChanged("CurrentPage");
                    this.UpdateTitle();
                }
            }
        }

        public string Title
        {
            get
            {
                return this.title;
            }

            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.OnPropertyChanged("Title");
                }
            }
        }

        public ReadOnlyCollection<BaseViewModel> Pages
        {
            get
            {
                // Switching the backup-or-restore choice swaps the whole list, but with the shared
                // objects at other positions only the page at index 2 actually differs.
                if (this.chooseOptionViewModel.IsBackup)
                {
                    return this.exportPages;
                }
                else
                {
                    return this.importPages;
                }
            }
        }

        public bool IsOnLastPage
        {
            get
            {
                // With four pages, this holds from index 3, the progress page.
                return this.Pages != null && this.currentpageIndex >= this.Pages.Count - 1;
            }
        }

        public ICommand MoveNextCommand
        {
            get
            {
                return new RelayCommand<object>(
                (parameter) =>
                {
                    this.MoveToNextPage();
                },
                (parameter) =>
                {
                    return this.CanMoveToNextPage;
                });
            }
        }

        public ICommand MovePreviousCommand
        {
            get
            {
                return new RelayCommand<object>(
                (parameter) =>
                {
                    this.MoveToPreviousPage();
                },
                (parameter) =>
                {
                    return this.CanMoveToPreviousPage;
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>(
                (parameter) =>
                {
                    this.CancelProcess();
                },
                (parameter) =>
                {
                    return this.IsCancelledEnabled;
                });
            }
        }

        private bool IsCancelledEnabled
        {
            get
            {
                // Cancel is turned off only while the progress page is shown and reports itself
                // valid; on any other page it stays on.
                return this.IsOnLastPage && this.CurrentPage.IsValidPage() ? false : true;
            }
        }

        private bool CanMoveToPreviousPage
        {
            get
            {
                // Back is offered only from index 2. Index 1 cannot go back, so the check page is
                // never revisited, and the progress page cannot go back either.
                return this.currentpageIndex > 1 && !this.IsOnLastPage;
            }
        }

        private bool CanMoveToNextPage
        {
            get
            {
                return this.CurrentPage.IsValidPage();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    // Only the list for the current choice is iterated, and shared pages appear in
                    // it once each.
                    foreach (BaseViewModel page in this.Pages)
                    {
                        page.Dispose();
                    }

                    this.disposed = true;
                }
            }
        }

        private void MoveToNextPage()
        {
            if (!this.IsOnLastPage)
            {
                BackupRestoreLogger.Instance.Log("Moving to next page", string.Empty, Diagnostics.ReportLevelType.Info);
                this.currentpageIndex++;
                // After the step, reaching the last page starts the operation with the FileData
                // collected by the wizard model.
                this.CurrentPage = this.Pages[this.currentpageIndex];

                if (this.IsOnLastPage)
                {
                    BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.RunExportOrImportProcess, this.wizardModel.FileData);
                }
            }
            else
            {
                // True tells the window to drop its confirmation handler and close without asking.
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.CloseBackupRestoreView, true);
            }
        }

        private void MoveToPreviousPage()
        {
            BackupRestoreLogger.Instance.Log("Moving to previous page", string.Empty, Diagnostics.ReportLevelType.Info);
            // There is no bounds check here, so the GoToPreviousPage message also steps back
            // without checking CanMoveToPreviousPage, unlike the Back command.
            this.currentpageIndex--;
            this.CurrentPage = this.Pages[this.currentpageIndex];
        }

        private void GoToPreviousPage(object parameter)
        {
            this.MoveToPreviousPage();
        }

        private void GoToNextPage(object parameter)
        {
            // The message path applies the same validity check as the Next command before moving.
            if (this.CanMoveToNextPage)
            {
                this.MoveToNextPage();
            }
        }

        private void CancelProcess()
        {
            // False keeps the window's confirmation prompt; the prompt itself cancels a running
            // process if the user agrees.
            BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.CloseBackupRestoreView, false);
        }

        public void CancelBackupRestoreProcess()
        {
            // The cancel message is sent only while the progress page is shown, which is the only
            // time an operation can be running.
            if (this.IsOnLastPage)
            {
                BackupAndRestoreCommunicator.NotifyColleagues(MediatorMessage.CancelProcess, null);
            }
        }

        private void CreatePages()
        {
            this.checkRunningProcessesViewModel = new CheckRunningProcessesViewModel();
            this.chooseOptionViewModel = new ChooseOptionViewModel();
            this.brProgressViewModel = new BRProgressViewModel();
            this.selectFolderViewModel = new SelectFolderViewModel();
            this.selectFileViewModel = new SelectFileViewModel();

            List<BaseViewModel> pages = new List<BaseViewModel>();
            pages.Add(this.checkRunningProcessesViewModel);
            pages.Add(this.chooseOptionViewModel);
            pages.Add(this.selectFolderViewModel);
            pages.Add(this.brProgressViewModel);
            this.exportPages = new ReadOnlyCollection<BaseViewModel>(pages);

            List<BaseViewModel> importPages = new List<BaseViewModel>();
            importPages.Add(this.checkRunningProcessesViewModel);
            importPages.Add(this.chooseOptionViewModel);
            importPages.Add(this.selectFileViewModel);
            importPages.Add(this.brProgressViewModel);

            // The two lists hold the same objects at positions 0, 1 and 3, so state on those pages
            // survives a change of mode.
            this.importPages = new ReadOnlyCollection<BaseViewModel>(importPages);
        }

        private void UpdateTitle()
        {
            // The first two pages, or a model still in InvalidMode, show the generic title; a mode
            // that matches neither later branch leaves the title unchanged.
            if ((this.wizardModel.FileData.ProcessMode == ProcessMode.InvalidMode) || this.currentpageIndex <= 1)
            {
                //// Default :: Backup and restore title
                this.Title = Resources.BackupAndRestoreTitle;
                return;
            }

            if ((this.wizardModel.FileData.ProcessMode == ProcessMode.BackupMode))
            {
                this.Title = Resources.BackupTitle;
                return;
            }

            if ((this.wizardModel.FileData.ProcessMode == ProcessMode.RestoreMode))
            {
                this.Title = Resources.RestoreTitle;
            }
        }
    }
}
