/*
 * Runs a set of locations through pluggable scanners, one scanner per protocol string, and turns
 * the scanners' events into events of its own. Before work starts, OnBeginWork takes the locations
 * in the order given by OrderLocations. It then uses AllowScanning to sort them into active and
 * inactive lists and into active lists grouped by protocol. Work then runs one Parallel.ForEach
 * branch per protocol: each branch initialises its scanner, scans the branch's locations in order
 * until Finish is set, and terminates the scanner. Threads inside a location scan register their
 * OS thread id so that Stop can cancel their blocking I/O on Windows.
 */
using Cyredor.Search;
using ValvaRo.Search;
using Pellenex.Diagnostics;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

namespace Cyredor.Search
{
	public partial class ProtocolScanner : AbstractRunnable
	{
		/// <summary>
		/// Each m_ delegate field from here down backs the public event of the matching name. The
		/// synchronized add and remove accessors change them, while the raise, On and Relay methods
		/// read them without a lock and copy them to a local before the null check.
		/// </summary>
		private EventHandler<LocationExceptionEventArgs> m_error;

		private EventHandler<EventArgs> m_beginScanningLocations;

		private EventHandler<EventArgs> m_endScanningLocations;

		private EventHandler<EventArgs> m_beginVetoingLocations;

		private EventHandler<EventArgs> m_endVetoingLocations;

		private EventHandler<LocationEventArgs> m_locationVetoed;

		private EventHandler<LocationEventArgs> m_beginScanningLocation;

		private EventHandler<LocationEventArgs> m_endScanningLocation;

		private EventHandler<LocationEventArgs> m_beginScanningFolder;

		private EventHandler<FolderEventArgs> m_endScanningFolder;

		private EventHandler<LocationEventArgs> m_folderScan;

		private EventHandler<ScannedLocationEventArgs> m_beginScanningItem;

		private EventHandler<ScannedLocationEventArgs> m_endScanningItem;

		private EventHandler<ScannedLocationEventArgs> m_itemScan;

		private EventHandler<LocationEventArgs> m_itemDeleted;

		private EventHandler<ScannedLocationEventArgs> m_itemChanged;

		private EventHandler<LocationRedirectedEventArgs> m_itemRenamed;

		private EventHandler<LocationRedirectedEventArgs> m_itemCopied;

		/// <summary>
		/// Keyed by IScanner.Protocol. RescanItem, RenameItem, CopyItem, DeleteItem and
		/// OnFolderScan use the indexer, so a protocol with no scanner makes those calls throw
		/// KeyNotFoundException.
		/// </summary>
		private IDictionary<string, IScanner> m_scanners = new Dictionary<string, IScanner>();

		/// <summary>
		/// Holds whatever Locations was given until OnBeginWork replaces it with the OrderLocations
		/// result, so after a start the Locations getter returns that ordered list.
		/// </summary>
		private IEnumerable<Location> m_locations;

		/// <summary>
		/// Null until VetoLocations first runs. Each entry holds a protocol's allowed locations in
		/// the order of m_locations, and Parallel.ForEach gives each entry its own branch.
		/// </summary>
		private Dictionary<string, List<Location>> m_activeProtocolLocations;

		private List<Location> m_activeLocations;

		private List<Location> m_inactiveLocations;

		/// <summary>
		/// OS ids of threads between OnBeginScanningLocation and OnEndScanningLocation. Every read
		/// and write locks on this set itself, and Stop holds that lock while it cancels I/O.
		/// </summary>
		private HashSet<uint> m_activeScanningThreadIds = new HashSet<uint>();

		/// <summary>
		/// The operating system's id of the calling thread (kernel32's GetCurrentThreadId on
		/// Windows).
		/// </summary>
		private static uint GetCurrentThreadId()
		{
#pragma warning disable 618
			// AppDomain.GetCurrentThreadId is marked obsolete, hence the 618 suppression; its int
			// result is cast to match the uint ids that OpenThread takes.
			return (uint)AppDomain.GetCurrentThreadId();
#pragma warning restore 618
		}

		/// <summary>
		/// Returns IntPtr.Zero when the thread can't be opened, for example because it has already
		/// exited; CancelPendingScannerIo skips such ids.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern IntPtr OpenThread(uint desiredAccess, [MarshalAs(UnmanagedType.Bool)] bool inheritHandle, uint threadId);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CancelSynchronousIo(IntPtr thread);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		private static extern bool CloseHandle(IntPtr handle);

		/// <summary>
		/// Cancels the blocking file-system call that each scanning thread may be waiting in, so a
		/// stop does not wait for a slow folder or share to answer. Called under the lock of
		/// m_activeScanningThreadIds. Only Windows has such a call; elsewhere the scanners stop at
		/// their next Finish check.
		/// </summary>
		private void CancelPendingScannerIo()
		{
			// On any other platform, no I/O is cancelled and the loop below does not run.
			if (Environment.OSVersion.Platform != PlatformID.Win32NT)
			{
				return;
			}
			// The caller holds the set's lock, so a scanning thread entering or leaving a location
			// blocks until this loop ends and can't change the set mid-iteration.
			foreach (uint threadId in m_activeScanningThreadIds)
			{
				// THREAD_TERMINATE is the access right CancelSynchronousIo needs.
				IntPtr thread = OpenThread(0x0001, false, threadId);
				if (thread != IntPtr.Zero)
				{
					// The result is not checked. A thread with no synchronous I/O pending just
					// gets a false return, and the handle is closed in either case.
					CancelSynchronousIo(thread);
					CloseHandle(thread);
				}
			}
		}

		/// <summary>
		/// Throws until VetoLocations has run in OnBeginWork. The dictionary returned is the live
		/// one, not a copy, and the next run replaces it.
		/// </summary>
		public Dictionary<string, List<Location>> ActiveProtocolLocations
		{
			get
			{
				Dictionary<string, List<Location>> dictionary = m_activeProtocolLocations;
				if (dictionary == null)
				{
					throw new InvalidOperationException("Active protocol locations aren't available yet");
				}
				return dictionary;
			}
		}

		/// <summary>
		/// Same rule as ActiveProtocolLocations: available only after vetoing, and this is the live
		/// list itself.
		/// </summary>
		public IEnumerable<Location> ActiveLocations
		{
			get
			{
				List<Location> list = m_activeLocations;
				if (list == null)
				{
					throw new InvalidOperationException("Active locations aren't available yet");
				}
				return list;
			}
		}

		public IEnumerable<Location> InactiveLocations
		{
			get
			{
				List<Location> list = m_inactiveLocations;
				if (list == null)
				{
					throw new InvalidOperationException("Inactive locations aren't available yet");
				}
				return list;
			}
		}

		/// <summary>
		/// Must be non-null before work begins, because OrderLocations passes it to the List
		/// constructor, which throws ArgumentNullException on null.
		/// </summary>
		public IEnumerable<Location> Locations
		{
			get
			{
				return m_locations;
			}
			set
			{
				m_locations = value;
			}
		}

		protected override string ThreadName
		{
			get
			{
				return "ProtocolScannerThread";
			}
		}

		public ProtocolScanner()
		{
		}

		/// <summary>
		/// ActiveProtocolLocations is read inside the try. If vetoing never ran, its
		/// InvalidOperationException still lets EndScanningLocations fire, and so does any
		/// AggregateException from the parallel scan.
		/// </summary>
		protected override void Work()
		{
			OnBeginScanningLocations();
			try
			{
				ScanProtocols(ActiveProtocolLocations);
			}
			finally
			{
				OnEndScanningLocations();
			}
		}

		/// <summary>
		/// Order of steps: stop this runnable, stop every registered scanner, then cancel I/O on
		/// the threads still registered. The cast throws InvalidCastException for a scanner that
		/// doesn't implement IStoppable.
		/// </summary>
		public override void Stop()
		{
			base.Stop();
			foreach (IScanner value in m_scanners.Values)
			{
				((IStoppable)value).Stop();
			}
			lock (m_activeScanningThreadIds)
			{
				CancelPendingScannerIo();
				// Once cleared, later OnEndScanningLocation calls find no id to remove;
				// HashSet.Remove simply returns false.
				m_activeScanningThreadIds.Clear();
			}
			// GC.KeepAlive(this), here and in the other methods, only keeps the instance reachable
			// until the call ends and has no other effect.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Dispatches on the caller's thread, directly to the scanner for item.Protocol,
		/// independent of whether Work is running.
		/// </summary>
		public virtual void RescanItem(Location item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			m_scanners[item.Protocol].RescanPath(item);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Dispatches on from.Protocol alone; to.Protocol is never checked, so the source's scanner
		/// handles the move whatever protocol the target names.
		/// </summary>
		public virtual void RenameItem(Location from, Location to)
		{
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}
			if (to == null)
			{
				throw new ArgumentNullException("to");
			}
			m_scanners[from.Protocol].RenamePath(from, to);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Chooses the scanner by from.Protocol, the same way as RenameItem.
		/// </summary>
		public virtual void CopyItem(Location from, Location to)
		{
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}
			if (to == null)
			{
				throw new ArgumentNullException("to");
			}
			m_scanners[from.Protocol].CopyPath(from, to);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Throws KeyNotFoundException when no scanner is registered for item.Protocol.
		/// </summary>
		public virtual void DeleteItem(Location item)
		{
			if (item == null)
			{
				throw new ArgumentNullException("item");
			}
			m_scanners[item.Protocol].DeletePath(item);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Dictionary.Remove returns false without error when the protocol is absent, so Replace
		/// also serves to add a scanner for a new protocol.
		/// </summary>
		public void Replace(IScanner scanner)
		{
			m_scanners.Remove(scanner.Protocol);
			Add(scanner);
		}

		/// <summary>
		/// Dictionary.Add throws ArgumentException if a scanner for the same Protocol is already
		/// registered; use Replace to swap one out.
		/// </summary>
		public void Add(IScanner scanner)
		{
			scanner.Error += RelayError;
			scanner.Announce += RelayAnnounce;
			scanner.BeginScanningFolder += RelayBeginScanningFolder;
			scanner.EndScanningFolder += RelayEndScanningFolder;
			scanner.FolderScan += RelayScanFolder;
			scanner.BeginScanningItem += RelayBeginScanningItem;
			scanner.EndScanningItem += RelayEndScanningItem;
			scanner.ItemScan += RelayItemScan;
			scanner.ItemDeleted += RelayItemDeleted;
			scanner.ItemChanged += RelayItemChanged;
			scanner.ItemRenamed += RelayItemRenamed;
			scanner.ItemCopied += RelayItemCopied;
			m_scanners.Add(scanner.Protocol, scanner);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Synchronized add and remove lock on this instance, so concurrent subscribers can't lose
		/// each other's delegates. Delegate.Remove leaves the chain unchanged for a handler that
		/// isn't in it and yields null once the last handler is removed.
		/// </summary>
		public event EventHandler<LocationExceptionEventArgs> Error
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_error = (EventHandler<LocationExceptionEventArgs>)Delegate.Combine(m_error, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_error = (EventHandler<LocationExceptionEventArgs>)Delegate.Remove(m_error, value);
				GC.KeepAlive(this);
			}
		}

		/// <summary>
		/// Raise helper with a caller-chosen sender. The delegate is copied to a local first, so a
		/// concurrent unsubscribe can't turn it null between the check and the call.
		/// </summary>
		[SpecialName]
		protected void raise_Error(object value0, LocationExceptionEventArgs value1)
		{
			EventHandler<LocationExceptionEventArgs> eventHandler = this.m_error;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<EventArgs> BeginScanningLocations
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_beginScanningLocations = (EventHandler<EventArgs>)Delegate.Combine(m_beginScanningLocations, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_beginScanningLocations = (EventHandler<EventArgs>)Delegate.Remove(m_beginScanningLocations, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_BeginScanningLocations(object value0, EventArgs value1)
		{
			EventHandler<EventArgs> eventHandler = this.m_beginScanningLocations;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<EventArgs> EndScanningLocations
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_endScanningLocations = (EventHandler<EventArgs>)Delegate.Combine(m_endScanningLocations, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_endScanningLocations = (EventHandler<EventArgs>)Delegate.Remove(m_endScanningLocations, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_EndScanningLocations(object value0, EventArgs value1)
		{
			EventHandler<EventArgs> eventHandler = this.m_endScanningLocations;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<EventArgs> BeginVetoingLocations
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_beginVetoingLocations = (EventHandler<EventArgs>)Delegate.Combine(m_beginVetoingLocations, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_beginVetoingLocations = (EventHandler<EventArgs>)Delegate.Remove(m_beginVetoingLocations, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_BeginVetoingLocations(object value0, EventArgs value1)
		{
			EventHandler<EventArgs> eventHandler = this.m_beginVetoingLocations;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<EventArgs> EndVetoingLocations
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_endVetoingLocations = (EventHandler<EventArgs>)Delegate.Combine(m_endVetoingLocations, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_endVetoingLocations = (EventHandler<EventArgs>)Delegate.Remove(m_endVetoingLocations, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_EndVetoingLocations(object value0, EventArgs value1)
		{
			EventHandler<EventArgs> eventHandler = this.m_endVetoingLocations;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		/// <summary>
		/// Raised once for each location that AllowScanning rejects, during OnBeginWork and before
		/// scanning starts.
		/// </summary>
		public event EventHandler<LocationEventArgs> LocationVetoed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_locationVetoed = (EventHandler<LocationEventArgs>)Delegate.Combine(m_locationVetoed, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_locationVetoed = (EventHandler<LocationEventArgs>)Delegate.Remove(m_locationVetoed, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_LocationVetoed(object value0, LocationEventArgs value1)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_locationVetoed;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		/// <summary>
		/// Raised on Parallel.ForEach worker threads, so handlers can run at the same time for
		/// locations of different protocols.
		/// </summary>
		public event EventHandler<LocationEventArgs> BeginScanningLocation
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_beginScanningLocation = (EventHandler<LocationEventArgs>)Delegate.Combine(m_beginScanningLocation, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_beginScanningLocation = (EventHandler<LocationEventArgs>)Delegate.Remove(m_beginScanningLocation, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_BeginScanningLocation(object value0, LocationEventArgs value1)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_beginScanningLocation;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<LocationEventArgs> EndScanningLocation
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_endScanningLocation = (EventHandler<LocationEventArgs>)Delegate.Combine(m_endScanningLocation, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_endScanningLocation = (EventHandler<LocationEventArgs>)Delegate.Remove(m_endScanningLocation, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_EndScanningLocation(object value0, LocationEventArgs value1)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_endScanningLocation;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<LocationEventArgs> BeginScanningFolder
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_beginScanningFolder = (EventHandler<LocationEventArgs>)Delegate.Combine(m_beginScanningFolder, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_beginScanningFolder = (EventHandler<LocationEventArgs>)Delegate.Remove(m_beginScanningFolder, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_BeginScanningFolder(object value0, LocationEventArgs value1)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_beginScanningFolder;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		/// <summary>
		/// Only scanners raise this, through RelayEndScanningFolder.
		/// </summary>
		public event EventHandler<FolderEventArgs> EndScanningFolder
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_endScanningFolder = (EventHandler<FolderEventArgs>)Delegate.Combine(m_endScanningFolder, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_endScanningFolder = (EventHandler<FolderEventArgs>)Delegate.Remove(m_endScanningFolder, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_EndScanningFolder(object value0, FolderEventArgs value1)
		{
			EventHandler<FolderEventArgs> eventHandler = this.m_endScanningFolder;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		/// <summary>
		/// Reaches subscribers from OnFolderScan, with this as the sender, after the scanner's
		/// ScanFolder returns. It also reaches them through RelayScanFolder for any FolderScan the
		/// scanner raises itself.
		/// </summary>
		public event EventHandler<LocationEventArgs> FolderScan
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_folderScan = (EventHandler<LocationEventArgs>)Delegate.Combine(m_folderScan, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_folderScan = (EventHandler<LocationEventArgs>)Delegate.Remove(m_folderScan, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_FolderScan(object value0, LocationEventArgs value1)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_folderScan;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<ScannedLocationEventArgs> BeginScanningItem
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_beginScanningItem = (EventHandler<ScannedLocationEventArgs>)Delegate.Combine(m_beginScanningItem, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_beginScanningItem = (EventHandler<ScannedLocationEventArgs>)Delegate.Remove(m_beginScanningItem, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_BeginScanningItem(object value0, ScannedLocationEventArgs value1)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_beginScanningItem;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<ScannedLocationEventArgs> EndScanningItem
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_endScanningItem = (EventHandler<ScannedLocationEventArgs>)Delegate.Combine(m_endScanningItem, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_endScanningItem = (EventHandler<ScannedLocationEventArgs>)Delegate.Remove(m_endScanningItem, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_EndScanningItem(object value0, ScannedLocationEventArgs value1)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_endScanningItem;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<ScannedLocationEventArgs> ItemScan
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_itemScan = (EventHandler<ScannedLocationEventArgs>)Delegate.Combine(m_itemScan, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_itemScan = (EventHandler<ScannedLocationEventArgs>)Delegate.Remove(m_itemScan, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_ItemScan(object value0, ScannedLocationEventArgs value1)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_itemScan;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		/// <summary>
		/// ItemDeleted, ItemChanged, ItemRenamed and ItemCopied are only relayed from scanners; in
		/// the relays the sender is the scanner.
		/// </summary>
		public event EventHandler<LocationEventArgs> ItemDeleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_itemDeleted = (EventHandler<LocationEventArgs>)Delegate.Combine(m_itemDeleted, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_itemDeleted = (EventHandler<LocationEventArgs>)Delegate.Remove(m_itemDeleted, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_ItemDeleted(object value0, LocationEventArgs value1)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_itemDeleted;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<ScannedLocationEventArgs> ItemChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_itemChanged = (EventHandler<ScannedLocationEventArgs>)Delegate.Combine(m_itemChanged, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_itemChanged = (EventHandler<ScannedLocationEventArgs>)Delegate.Remove(m_itemChanged, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_ItemChanged(object value0, ScannedLocationEventArgs value1)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_itemChanged;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<LocationRedirectedEventArgs> ItemRenamed
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_itemRenamed = (EventHandler<LocationRedirectedEventArgs>)Delegate.Combine(m_itemRenamed, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_itemRenamed = (EventHandler<LocationRedirectedEventArgs>)Delegate.Remove(m_itemRenamed, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_ItemRenamed(object value0, LocationRedirectedEventArgs value1)
		{
			EventHandler<LocationRedirectedEventArgs> eventHandler = this.m_itemRenamed;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		public event EventHandler<LocationRedirectedEventArgs> ItemCopied
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				m_itemCopied = (EventHandler<LocationRedirectedEventArgs>)Delegate.Combine(m_itemCopied, value);
				GC.KeepAlive(this);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				m_itemCopied = (EventHandler<LocationRedirectedEventArgs>)Delegate.Remove(m_itemCopied, value);
				GC.KeepAlive(this);
			}
		}

		[SpecialName]
		protected void raise_ItemCopied(object value0, LocationRedirectedEventArgs value1)
		{
			EventHandler<LocationRedirectedEventArgs> eventHandler = this.m_itemCopied;
			if (eventHandler != null)
			{
				eventHandler(value0, value1);
			}
		}

		/// <summary>
		/// Exposes the live dictionary, so a subclass that changes it bypasses the event wiring
		/// that Add performs.
		/// </summary>
		protected IDictionary<string, IScanner> Scanners
		{
			get
			{
				return m_scanners;
			}
		}

		/// <summary>
		/// OrderLocations must come first because VetoLocations iterates m_locations. For example,
		/// locations [a(file), b(smb), c(file)], all allowed, give active groups {file: [a, c],
		/// smb: [b]}.
		/// </summary>
		protected override void OnBeginWork()
		{
			m_locations = OrderLocations();
			VetoLocations();
			base.OnBeginWork();
		}

		/// <summary>
		/// Subclasses return false to veto a location; it then goes to InactiveLocations and raises
		/// LocationVetoed.
		/// </summary>
		protected virtual bool AllowScanning(Location location)
		{
			return true;
		}

		/// <summary>
		/// Raises Error with this as the sender, then announces an Error-level report with the
		/// exception message and the location's text. location and e must be non-null, or the
		/// report line throws.
		/// </summary>
		protected virtual void OnError(Location location, Exception e)
		{
			EventHandler<LocationExceptionEventArgs> eventHandler = this.m_error;
			LocationExceptionEventArgs e2 = new LocationExceptionEventArgs(e, location);
			EventHandler<LocationExceptionEventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e2);
			}
			string text = "Exception: Error={0}";
			OnAnnounce(new Report(ReportLevelType.Error, this, string.Format(CultureInfo.InvariantCulture, text, new object[1] { e.Message }), location.ToString()));
			GC.KeepAlive(this);
		}

		protected virtual void OnBeginScanningLocations()
		{
			EventHandler<EventArgs> eventHandler = this.m_beginScanningLocations;
			EventArgs e = EventArgs.Empty;
			EventHandler<EventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
		}

		protected virtual void OnEndScanningLocations()
		{
			EventHandler<EventArgs> eventHandler = this.m_endScanningLocations;
			EventArgs e = EventArgs.Empty;
			EventHandler<EventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
		}

		protected virtual void OnBeginVetoingLocations()
		{
			EventHandler<EventArgs> eventHandler = this.m_beginVetoingLocations;
			EventArgs e = EventArgs.Empty;
			EventHandler<EventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
		}

		protected virtual void OnEndVetoingLocations()
		{
			EventHandler<EventArgs> eventHandler = this.m_endVetoingLocations;
			EventArgs e = EventArgs.Empty;
			EventHandler<EventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
		}

		protected virtual void OnLocationVetoed(Location location)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_locationVetoed;
			LocationEventArgs e = new LocationEventArgs(location);
			EventHandler<LocationEventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
		}

		/// <summary>
		/// The event fires before the thread id is registered. If a handler throws, ScanLocation's
		/// catch handles it, the id is never added and OnEndScanningLocation is not called.
		/// </summary>
		protected virtual void OnBeginScanningLocation(Location location)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_beginScanningLocation;
			LocationEventArgs e = new LocationEventArgs(location);
			EventHandler<LocationEventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
			lock (m_activeScanningThreadIds)
			{
				// Registering here lets a Stop that arrives while ScanFolder blocks cancel this
				// thread's pending I/O.
				m_activeScanningThreadIds.Add(GetCurrentThreadId());
			}
			GC.KeepAlive(this);
		}

		protected virtual void OnEndScanningLocation(Location location)
		{
			// The id is removed before EndScanningLocation handlers run, so a Stop during those
			// handlers does not cancel I/O they start.
			lock (m_activeScanningThreadIds)
			{
				m_activeScanningThreadIds.Remove(GetCurrentThreadId());
			}
			LocationEventArgs e = new LocationEventArgs(location);
			EventHandler<LocationEventArgs> eventHandler = this.m_endScanningLocation;
			EventHandler<LocationEventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
		}

		/// <summary>
		/// Runs the scanner synchronously on the current branch thread. An exception from the
		/// lookup or from ScanFolder skips the event and reaches ScanLocation's catch after
		/// OnEndScanningLocation.
		/// </summary>
		protected virtual void OnFolderScan(Location folder)
		{
			IScanner scanner = m_scanners[folder.Protocol];
			scanner.ScanFolder(folder);
			EventHandler<LocationEventArgs> eventHandler = this.m_folderScan;
			LocationEventArgs e = new LocationEventArgs(folder);
			EventHandler<LocationEventArgs> eventHandler2 = eventHandler;
			if (eventHandler2 != null)
			{
				eventHandler2(this, e);
			}
		}

		/// <summary>
		/// The default keeps the input order and snapshots it into a new list. An override decides
		/// the scan order within each protocol, because grouping keeps this order.
		/// </summary>
		protected virtual IEnumerable<Location> OrderLocations()
		{
			return new List<Location>(m_locations);
		}

		/// <summary>
		/// The three collections are rebuilt on every call. If AllowScanning or a LocationVetoed
		/// handler throws, EndVetoingLocations still fires and the lists stay partly filled.
		/// </summary>
		private void VetoLocations()
		{
			OnBeginVetoingLocations();
			try
			{
				m_inactiveLocations = new List<Location>();
				m_activeLocations = new List<Location>();
				m_activeProtocolLocations = new Dictionary<string, List<Location>>();
				Location current;
				foreach (Location item in m_locations)
				{
					current = item;
					if (AllowScanning(current))
					{
						string protocol = current.Protocol;
						// The first allowed location of a protocol creates its group, so protocols
						// whose locations are all vetoed get no entry and no branch.
						if (!m_activeProtocolLocations.ContainsKey(protocol))
						{
							m_activeProtocolLocations.Add(protocol, new List<Location>());
						}
						m_activeProtocolLocations[protocol].Add(current);
						m_activeLocations.Add(current);
					}
					else
					{
						OnLocationVetoed(current);
						m_inactiveLocations.Add(current);
					}
				}
			}
			finally
			{
				OnEndVetoingLocations();
			}
		}

		private void ScanProtocols(Dictionary<string, List<Location>> protocols)
		{
			// Branches may run at the same time, one per protocol. Any exceptions they throw are
			// gathered and rethrown as one AggregateException after every branch ends.
			Parallel.ForEach(protocols, ScanProtocol);
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Terminate runs whenever Initialise returned, even if scanning throws. If Initialise
		/// itself throws, Terminate is skipped and the exception ends this branch.
		/// </summary>
		private void ScanProtocol(IScanner scanner, List<Location> locations)
		{
			scanner.Initialise();
			try
			{
				ScanLocations(locations);
			}
			finally
			{
				scanner.Terminate();
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// A protocol with active locations but no registered scanner gets a Warning report, and
		/// its locations are skipped without error.
		/// </summary>
		private void ScanProtocol(KeyValuePair<string, List<Location>> protocol)
		{
			string text = null;
			if (m_scanners.ContainsKey(protocol.Key))
			{
				List<Location> value = protocol.Value;
				ScanProtocol(m_scanners[protocol.Key], value);
			}
			else
			{
				text = "Scanner not found for the protocol: ";
				OnAnnounce(new Report(ReportLevelType.Warning, this, text + protocol.Key));
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Finish is checked only between locations, so a stop lets the current location run until
		/// its scanner returns or its I/O is cancelled.
		/// </summary>
		private void ScanLocations(IEnumerable<Location> locations)
		{
			foreach (Location item in locations)
			{
				if (base.Finish)
				{
					break;
				}
				ScanLocation(item);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Catches every exception, so one failing location does not end its protocol's loop. The
		/// nesting makes OnEndScanningLocation run exactly when OnBeginScanningLocation completed.
		/// </summary>
		private void ScanLocation(Location location)
		{
			try
			{
				OnBeginScanningLocation(location);
				try
				{
					OnFolderScan(location);
				}
				finally
				{
					OnEndScanningLocation(location);
				}
			}
			catch (Exception ex)
			{
				string text = "Location scan exception raised: {0}: {1}";
				string information = string.Format(CultureInfo.InvariantCulture, text, location.ToString(), ex.Message);
				// A Critical report marked Private that carries the stack trace, unlike
				// RelayError's report, which is marked None and carries the item's text.
				OnAnnounce(new Report(ReportLevelType.Critical, this, PrivacyLevelType.Private, information, ex.StackTrace));
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Passes the scanner's own sender and report through unchanged.
		/// </summary>
		private void RelayAnnounce(object @object, ReportEventArgs e)
		{
			OnAnnounce(@object, e);
		}

		/// <summary>
		/// Forwards to Error subscribers with the scanner as the sender, then announces an
		/// Error-level report. e.Exception and e.Item must be non-null for the report to be built.
		/// </summary>
		private void RelayError(object @object, LocationExceptionEventArgs e)
		{
			EventHandler<LocationExceptionEventArgs> eventHandler = this.m_error;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
			Exception exception = e.Exception;
			Location item = e.Item;
			string text = "Scanning exception raised: {0}";
			string information = string.Format(CultureInfo.InvariantCulture, text, exception.Message);
			OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.None, information, item.ToString()));
			GC.KeepAlive(this);
		}

		/// <summary>
		/// This and the following relays forward the scanner's sender and arguments unchanged,
		/// whereas the On methods pass this as the sender.
		/// </summary>
		private void RelayBeginScanningFolder(object @object, LocationEventArgs e)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_beginScanningFolder;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayEndScanningFolder(object @object, FolderEventArgs e)
		{
			EventHandler<FolderEventArgs> eventHandler = this.m_endScanningFolder;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayScanFolder(object @object, LocationEventArgs e)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_folderScan;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayBeginScanningItem(object @object, ScannedLocationEventArgs e)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_beginScanningItem;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayEndScanningItem(object @object, ScannedLocationEventArgs e)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_endScanningItem;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayItemScan(object @object, ScannedLocationEventArgs e)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_itemScan;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayItemDeleted(object @object, LocationEventArgs e)
		{
			EventHandler<LocationEventArgs> eventHandler = this.m_itemDeleted;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayItemChanged(object @object, ScannedLocationEventArgs e)
		{
			EventHandler<ScannedLocationEventArgs> eventHandler = this.m_itemChanged;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayItemRenamed(object @object, LocationRedirectedEventArgs e)
		{
			EventHandler<LocationRedirectedEventArgs> eventHandler = this.m_itemRenamed;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}

		private void RelayItemCopied(object @object, LocationRedirectedEventArgs e)
		{
			EventHandler<LocationRedirectedEventArgs> eventHandler = this.m_itemCopied;
			if (eventHandler != null)
			{
				eventHandler(@object, e);
			}
		}
	}
}
