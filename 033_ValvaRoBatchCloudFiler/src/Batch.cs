/*
 * Holds one batch of migration work, both as stored data and as view state for WPF binding.
 * MigrationStore fills the stored columns and the per-status item counts, and the setters derive
 * display values from them: Status picks the progress-bar brush and checkbox availability, and
 * ExportInfo fills ExportLocationNames for shared-mailbox batches. ExportInfo and ImportInfo hold
 * JSON text that several getters parse again on every read. No property raises change
 * notifications, so a bound view only sees the values present when it reads them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.Linq;

namespace ValvaRo.BatchCloudFiler
{
    public class Batch
    {
        BatchStatus _status;
        string _exportInfo;

        /// <summary>
        /// Assigning Status through its setter gives every new batch an initial brush and an
        /// enabled checkbox; DateCreated holds local time until a stored value replaces it.
        /// </summary>
        public Batch()
        {
            Status = BatchStatus.New;
            DateCreated = DateTime.Now;
        }

        public int Id { get; set; }

        public ExportProtocol ExportProtocol { get; set; }

        public ImportProtocol ImportProtocol { get; set; }

        public string ExportInfo
        {
            get
            {
                return _exportInfo;
            }
            set
            {
                _exportInfo = value;
                // ExportProtocol must already be set, because it is checked at assignment time,
                // and the JSON must parse through SharedMailboxExportLocation.FromJson. The names
                // of all listed folders are joined whatever their Export flag, so folders Inbox
                // and Archive give "Inbox, Archive" once TrimEnd drops the final separator.
                if (ExportProtocol == ExportProtocol.ExchangeSharedMailboxGraph)
                {
                    var stringBuilder = new System.Text.StringBuilder();
                    var mailboxFolders = SharedMailboxExportLocation.FromJson(_exportInfo).MailboxFolders;
                    for (int i = 0; i < mailboxFolders.Count; i++)
                    {
                        stringBuilder.Append(mailboxFolders[i].Name).Append(", ");
                    }
                    ExportLocationNames = stringBuilder.ToString().TrimEnd(new[] { ',', ' ' });
                }
            }
        }

        public string ImportInfo { get; set; }

        public DateTime DateCreated { get; set; }

        public DateTime DateCompleted { get; set; }

        public BatchStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                // The checkbox starts enabled for each status, and only Complete clears it.
                IsCheckboxEnabled = true;
                if (_status == BatchStatus.New)
                {
                    ProgressBarStateForeground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 221, 224, 227));
                }
                else if (_status == BatchStatus.InProgress)
                {
                    ProgressBarStateForeground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 27, 131, 139));
                }
                else if (_status == BatchStatus.Incomplete)
                {
                    ProgressBarStateForeground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 213, 146, 15));
                }
                else if (_status == BatchStatus.Cancelled)
                {
                    ProgressBarStateForeground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 209, 23, 35));
                }
                else if (_status == BatchStatus.Complete)
                {
                    ProgressBarStateForeground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 4, 206, 125));
                    IsCheckboxEnabled = false;
                }
                else if (_status == BatchStatus.Queued)
                {
                    ProgressBarStateForeground = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 110, 120, 129));
                }
            }
        }

        public bool RetainHierarchy { get; set; } = true;

        public double ProgressBarStateValue { get; set; }

        public double ProgressBarStateMaximumValue
        {
            get
            {
                // Sums all items: 3 new, 5 succeeded and 2 failed give 10. An unfinished batch
                // with no items returns 1 instead of 0, so the bar keeps a nonzero range, while a
                // Complete batch with no items returns 0.
                var totalItems = NewItemsCount + SucceededItemsCount + FailedItemsCount;
                if (Status != BatchStatus.Complete && totalItems == 0)
                {
                    return 1;
                }
                return totalItems;
            }
        }

        public Brush ProgressBarStateForeground { get; set; }

        public Visibility BatchDetailsVisibility { get; set; } = Visibility.Collapsed;

        public IList<Migration> MigrationList { get; set; }

        /// <summary>
        /// Each of these getters parses the JSON again on every read; a missing key yields a null
        /// token, and ToString on it throws.
        /// </summary>
        public string ExportLocation => JObject.Parse(ExportInfo)["path"].ToString();
        public string ExportMailboxSmtp => JObject.Parse(ExportInfo)["mailboxSmtp"].ToString();
        public string ImportLocation => JObject.Parse(ImportInfo)["path"].ToString();

        public bool IsSelectedForMigration { get; set; }

        public bool IsCheckboxEnabled { get; set; }
        public string ExportLocationNames { get; set; }

        public int NewItemsCount { get; set; }

        public int SucceededItemsCount { get; set; }
        public int FailedItemsCount { get; set; }

        /// <summary>
        /// With 3 new, 5 succeeded and 2 failed this reads "Total Items: 10, Succeeded: 5, Failed:
        /// 2, Remaining: 3".
        /// </summary>
        public string ItemsFound => $"Total Items: {NewItemsCount + SucceededItemsCount + FailedItemsCount}, Succeeded: {SucceededItemsCount}, Failed: {FailedItemsCount}, Remaining: {NewItemsCount}";

        public Visibility DisplaySourceFolders
        {
            get
            {
                if (string.IsNullOrEmpty(ExportLocationNames))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public Visibility DisplayDestination
        {
            get
            {
                // Parses ImportInfo on each read and hides the destination when its Path is null
                // or empty.
                var importLocation = JsonConvert.DeserializeObject<SharePointImportLocation>(ImportInfo);

                if (string.IsNullOrEmpty(importLocation.Path))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }
    }
}
