using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Graph;

namespace ValvaRo.BatchCloudFiler
{
    /// <summary>
    /// The top-level folders of a shared mailbox, read through Graph, to tick for export.
    /// </summary>
    internal class ExportLocationsSharedMailboxViewModel : INotifyPropertyChanged
    {
        private readonly GraphServiceClient _graphServiceClient;
        private readonly SharedMailboxExportLocation _location;
        private List<MailboxFolder> _items;
        private string _infoLabelContent = string.Empty;

        public ExportLocationsSharedMailboxViewModel(GraphServiceClient graphServiceClient, string mailboxSmtpAddress)
        {
            _graphServiceClient = graphServiceClient;
            _location = SharedMailboxExportLocation.FromSmtp(mailboxSmtpAddress);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Null until the folders have been read, and when they could not be.
        /// </summary>
        public List<MailboxFolder> Items
        {
            get { return _items; }
            private set
            {
                _items = value;
                OnPropertyChanged(nameof(Items));
            }
        }

        public string InfoLabelContent
        {
            get { return _infoLabelContent; }
            set
            {
                _infoLabelContent = value;
                OnPropertyChanged(nameof(InfoLabelContent));
            }
        }

        /// <summary>
        /// The mailbox with the folders read; their Export flags are the ticks.
        /// </summary>
        public ExportLocation SelectedLocation => Items == null ? null : _location;

        public void RetrieveExportLocations()
        {
            try
            {
                var folders = new List<MailboxFolder>();
                var page = _graphServiceClient.Users[_location.MailboxSmtp].MailFolders.GetAsync(r => r.QueryParameters.Select = new[] { "id", "displayName" }).GetAwaiter().GetResult();
                folders.AddRange(page.Value.Select(f => new MailboxFolder(f)));
                while (page.OdataNextLink != null)
                {
                    page = _graphServiceClient.Users[_location.MailboxSmtp].MailFolders.WithUrl(page.OdataNextLink).GetAsync().GetAwaiter().GetResult();
                    folders.AddRange(page.Value.Select(f => new MailboxFolder(f)));
                }

                _location.MailboxFolders = folders;
                Items = folders;
                InfoLabelContent = $"Folders of {_location.MailboxSmtp}";
            }
            catch (Exception exception)
            {
                Logger.Log(exception);
                Items = null;
                InfoLabelContent = $"Unable to read the folders of {_location.MailboxSmtp}: {exception.Message}";
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
