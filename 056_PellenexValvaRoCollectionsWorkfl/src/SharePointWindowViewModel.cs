/*
 * Backs a modal SharePoint path dialog: SharePointPath holds the entered path and raises change
 * notification, while the OK and Cancel commands log, set the window's DialogResult to true or
 * false and close it.
 */
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.Collections.Utilities;
using System.Windows;
using System.Windows.Input;

namespace Pellenex.ValvaRo.Collections.Workflow
{
    public class SharePointWindowViewModel : BindableObject
    {
        private string path;

        public SharePointWindowViewModel()
        {
        }

        public string SharePointPath
        {
            get
            {
                return this.path;
            }

            set
            {
                this.path = value;
                this.RaisePropertyChanged("SharePointPath");
            }
        }

        public ICommand OkCommand
        {
            get
            {
                // The command parameter is expected to be the dialog Window itself, and each read
                // of the property builds a new command object.
                return new RelayCommand<object>((paramter) =>
                {
                    CollectionLogger.Instance.Log("Sharepoint location selected. Closing the sharepoint window", string.Empty, ReportLevelType.Output);
                    (paramter as Window).DialogResult = true;
                    (paramter as Window).Close();
                });
            }
        }

        public ICommand CancelCommand
        {
            get
            {
                return new RelayCommand<object>((paramter) =>
                {
                    CollectionLogger.Instance.Log("Cancel Clicked. Closing the sharepoint window", string.Empty, ReportLevelType.Output);
                    (paramter as Window).DialogResult = false;
                    (paramter as Window).Close();
                });
            }
        }
    }
}
