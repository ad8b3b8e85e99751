/*
 * Holds the data behind the status window: log lines, the filing items fetched from the processor,
 * and a display range stored per user in the registry. UpdateDisplayRange maps the stored position
 * "0" to "8" to a query string for the processor and a caption for the window. UpdateResults then
 * fetches items for that query. It rebuilds the bound list only when the set of
 * ItemGuid-plus-Status keys has changed, so repeated refreshes with the same results leave the
 * list untouched. Setting the position writes it back, then recomputes the range and refreshes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Pellenex.Diagnostics;
using Pellenex.ValvaRo.CacheFiler;
using Pellenex.Wpf;

namespace Pellenex.ValvaRo.Filer.Status
{
	public class FilerStatusViewModel : BindableObject
	{
		private string activityDisplayRangeText;
		private readonly ObservableCollection<string> logItems = new ObservableCollection<string>();
		private readonly ObservableCollection<FilingItem> items = new ObservableCollection<FilingItem>();
		/// <summary>
		/// Keys of the items now in Items, compared against each new fetch.
		/// </summary>
		private readonly HashSet<string> itemsCurrentSet = new HashSet<string>();
		/// <summary>
		/// Scratch set rebuilt on every UpdateResults call.
		/// </summary>
		private readonly HashSet<string> itemsNewSet = new HashSet<string>();
		private Processor cacheprocessor = new Processor();
		#region Loging

		private static Pellenex.Diagnostics.Logger logger = new Pellenex.Diagnostics.Logger("Filer.Status");

		#endregion



		public FilerStatusViewModel()
		{
logger.Profile();

			// Must come first: it sets ActivityDisplayRangeQueryText, which UpdateResults passes
			// to the processor.
			UpdateDisplayRange();
			UpdateResults();
		}

		public string ActivityDisplayRangePosition
		{
			get
			{
				// Used when the key or value is missing, which selects the 3-minute range.
				string result = "1";
				Microsoft.Win32.RegistryKey registryKey =
					   Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\brineLix\ValvaRo\Filer Status");
				if (registryKey != null)
				{
					object registryValue = registryKey.GetValue("ActivityDisplayRangePosition");
					if (registryValue != null)
					{
						// ToString lets any stored value type match the string cases in
						// UpdateDisplayRange.
						result = registryValue.ToString();
					}
				}
				return result;
			}
			set
			{
				Microsoft.Win32.RegistryKey registryKey =
					Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\brineLix\ValvaRo\Filer Status");
				registryKey.SetValue("ActivityDisplayRangePosition", value);

				UpdateDisplayRange();
				UpdateResults();
			}
		}

		public string ActivityDisplayRangeText
		{
			get
			{
				return activityDisplayRangeText;
			}

			set
			{
				activityDisplayRangeText = value;
				RaisePropertyChanged("ActivityDisplayRangeText");
			}
		}

		public string ActivityDisplayRangeQueryText
		{
			get; set;
		}

		public ObservableCollection<FilingItem> Items
		{
			get
			{
				return items;
			}
		}

		public ObservableCollection<string> LogItems
		{
			get
			{
				return logItems;
			}
		}



		public ICommand CancelFilingCommand
		{
			get
			{
				// A new command is built on each get; parameters that are not a FilingItem are
				// ignored.
				return new RelayCommand<object>(
					paramter =>
					{
						if (paramter is FilingItem filingItem)
						{
							logger.Profile();
							cacheprocessor.CancelItemFilingWithItemId(filingItem.ItemId);
						}
					});
			}
		}

		public void Log(string line)
		{
logger.Profile();

			logItems.Add(line);
		}

		public void UpdateResults()
		{
			List<FilingItem> currentItems = cacheprocessor.RetrieveFilingDetails(ActivityDisplayRangeQueryText).ToList();

			itemsNewSet.Clear();
			// Status is part of the key, so an item whose status changes counts as a different
			// entry.
			currentItems.ForEach(i => itemsNewSet.Add(i.ItemGuid + i.Status));

			// Example: if a fetch returns the same two items with the same statuses, the sets are
			// equal and nothing changes. If one item's status changes, its key differs and the
			// whole list is rebuilt. Order and duplicate keys are ignored by this comparison.
			if (!itemsCurrentSet.SetEquals(itemsNewSet))
			{
logger.Profile();
			
				// The list is cleared and refilled rather than merged, so bound views see a reset
				// followed by adds.
				items.Clear();
				currentItems.ForEach(i => items.Add(i));

				itemsCurrentSet.Clear();
				// Copying the new keys makes the next call compare against what is actually
				// displayed.
				itemsCurrentSet.UnionWith(itemsNewSet);
			}
		}

		private void UpdateDisplayRange()
		{
			switch (ActivityDisplayRangePosition)
			{
				case "0":
					ActivityDisplayRangeQueryText = "now";
					ActivityDisplayRangeText = "only list emails which have not been filed";
					break;

				case "1":
					ActivityDisplayRangeQueryText = "-3 Minute";
					ActivityDisplayRangeText = "3 minutes";
					break;

				case "2":
					ActivityDisplayRangeQueryText = "-30 Minute";
					ActivityDisplayRangeText = "30 minutes";
					break;

				case "3":
					ActivityDisplayRangeQueryText = "-3 Hour";
					ActivityDisplayRangeText = "3 hours";
					break;

				case "4":
					ActivityDisplayRangeQueryText = "-1 Day";
					ActivityDisplayRangeText = "1 day";
					break;

				case "5":
					ActivityDisplayRangeQueryText = "-7 Day";
					ActivityDisplayRangeText = "1 week";
					break;

				case "6":
					ActivityDisplayRangeQueryText = "-1 Month";
					ActivityDisplayRangeText = "1 month";
					break;

				case "7":
					ActivityDisplayRangeQueryText = "-1 Year";
					ActivityDisplayRangeText = "1 year";
					break;

				case "8":
					ActivityDisplayRangeQueryText = "-100 Year";
					ActivityDisplayRangeText = "all emails";
					break;

				// Unknown positions fall back to the same 30-minute query as "2".
				default:
					ActivityDisplayRangeQueryText = "-30 Minute";
					ActivityDisplayRangeText = "30 minutes.";
					break;
			}
		}

		#region Custom

		private void CheckSharedMemoryProtection()
		{
			try
			{
				// Reads a header of three 32-bit integers from a named shared memory map and logs
				// them. If the map does not exist, it logs that instead.
				using (System.IO.MemoryMappedFiles.MemoryMappedFile mmf = 
					System.IO.MemoryMappedFiles.MemoryMappedFile.OpenExisting(
					"BSM-961a29fc-adc0-11e3-a5e2-0800200c9a66-15-4"))
				{
					System.Threading.Mutex mutex = System.Threading.Mutex.OpenExisting("testmapmutex");
					// Held while reading so another process using the same mutex cannot change the
					// header mid-read.
					mutex.WaitOne();
					using (System.IO.MemoryMappedFiles.MemoryMappedViewStream stream = mmf.CreateViewStream())
					{
						System.IO.BinaryReader reader = new System.IO.BinaryReader(stream);
						// The values are read in order from offsets 0, 4 and 8 of the view.
						Log(string.Format(CultureInfo.InvariantCulture, "version: {0}", reader.ReadInt32()));
						Log(string.Format(CultureInfo.InvariantCulture, "size: {0}", reader.ReadInt32()));
						Log(string.Format(CultureInfo.InvariantCulture, "timestamp: {0}", reader.ReadInt32()));
					}
					mutex.ReleaseMutex();
				}
			}
			catch (System.IO.FileNotFoundException)
			{
				Log("Memory-mapped file does not exist.");
			}
		}

		#endregion Custom
	}
}
