/*
 * Declares the contracts for indexing workers. Builders accept and turn scanned locations into
 * Metadata. Controllable and runnable workers can be nudged, paused, started, halted and joined.
 * Scanners offer folder and path operations and raise events for folders and items. Watchable
 * sources accept possible watch locations. IStoppable is the shared base that provides Stop and
 * the Finish flag to IControllable, IRunnable and IScanner.
 */
using System;
using ValvaRo.Search;
using Pellenex.Diagnostics;
using System.Runtime.InteropServices;

namespace Cyredor.Search
{
	/// <summary>
	/// Interface for anything deriving off the IBuilder class.
	/// </summary>
	public interface IBuilder : IReporter
	{
        void Initialise();

        void Terminate();
        /// <summary>
        /// This result and Finish below are marshalled as a one-byte value, so native or COM
        /// callers see a 1-byte boolean instead of the default 4-byte one.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        bool Acceptable(ScannedLocation item);
        Metadata Build(ScannedLocation item);
    }

    public interface IControllable : IStoppable
    {
        void Nudge();
        void Wait();
        void Pause(TimeSpan wait);
    }

    /// <summary>
    /// An implementer must also supply Nudge, Wait, Pause, Stop and Finish through the
    /// IControllable and IStoppable chain.
    /// </summary>
    public interface IRunnable : IControllable
    {
        void Go();
        void Halt();
        void Join();
        void Execute();
        event EventHandler<EventArgs> BeginWork;
        event EventHandler<EventArgs> EndWork;
        event EventHandler<ExceptionEventArgs> StartupError;
        event EventHandler<ExceptionEventArgs> ShutdownError;
    }

    /// <summary>
    /// Inherits Stop and Finish from IStoppable along with the IReporter members.
    /// </summary>
    public interface IScanner : IStoppable, IReporter
	{
        void Initialise();
        void Terminate();
        void ScanFolder(Location folder);
        void AddFolder(Location folder);
        void RemoveFolder(Location folder);
        string Protocol { get; }
        string FolderSeparator { get; }
        void RescanPath(PathInformation path);
        void RenamePath(PathInformation from, PathInformation to);
        void CopyPath(PathInformation from, PathInformation to);
        void DeletePath(PathInformation path);
        event EventHandler<LocationExceptionEventArgs> Error;
        event EventHandler<LocationEventArgs> BeginScanningFolder;
        event EventHandler<FolderEventArgs> EndScanningFolder;
        event EventHandler<LocationEventArgs> FolderScan;

        event EventHandler<ScannedLocationEventArgs> BeginScanningItem;
        event EventHandler<ScannedLocationEventArgs> EndScanningItem;
        event EventHandler<ScannedLocationEventArgs> ItemScan;
        event EventHandler<LocationEventArgs> ItemDeleted;
        event EventHandler<ScannedLocationEventArgs> ItemChanged;
        event EventHandler<LocationRedirectedEventArgs> ItemRenamed;
        event EventHandler<LocationRedirectedEventArgs> ItemCopied;
    }

    public interface IStoppable
	{
        void Stop();
        bool Finish { [return: MarshalAs(UnmanagedType.U1)] get; [param: MarshalAs(UnmanagedType.U1)] set; }
    }

    public interface IWatchable
    {
        event EventHandler<EventArgs> BeginWatching;
        event EventHandler<EventArgs> EndWatching;
        void AddPossibleWatcher(Location location);
    }
}
