/*
 * Runs a derived class's Work method on its own named thread, using the finish flag and work lock
 * of AbstractControllable. Go clears Finish and starts the thread. Halt calls Stop and then Join.
 * Execute is Go followed by Join, so it returns only after Work has ended. On the worker thread,
 * BeginWork is raised, Work runs, and EndWork is raised even if Work threw. Failures in those
 * events go through StartupError or ShutdownError. They, like any other exception, become an Error
 * report instead of leaving the thread.
 */
using System;
using System.Threading;
using System.Globalization;
using Pellenex.Diagnostics;

namespace Cyredor.Search
{
   public abstract class AbstractRunnable : AbstractControllable, IRunnable
   {
      /// <summary>
      /// Guards the thread reference. It is separate from the work lock, so Join can block here
      /// while the worker still takes the work lock in Wait or Pause.
      /// </summary>
      private object m_workerLock = new object();

      /// <summary>
      /// Passes true as the base's finish argument; Go sets Finish to false before any thread
      /// starts.
      /// </summary>
      protected AbstractRunnable()
         : base(true)
      {
      }

      #region Protected Members

      protected abstract void Work();

      protected abstract string ThreadName
      {
         get;
      }

      protected virtual void Start()
      {
         OnAnnounce(new Report(this, "Start"));

         lock (m_workerLock)
         {
            // Each call creates a new thread and replaces the stored reference, so Join waits only
            // for the thread from the latest call.
            WorkerThread = new System.Threading.Thread(StartWorker);
            WorkerThread.Name = ThreadName;
            WorkerThread.Start();
         }
         System.GC.KeepAlive(this);
      }

      #endregion

      #region Private Members

      private Thread m_workerThread;

      private Thread WorkerThread
      {
         get
         {
            lock (m_workerLock)
            {
               System.GC.KeepAlive(this);
               return m_workerThread;
            }
         }
         set
         {
            lock (m_workerLock)
            {
               m_workerThread = value;
            }
         }
      }

      private object WorkerLock
      {
         get
         {
            return m_workerLock;
         }
      }

      #endregion

      #region Internal Members

      #region IRunnable Members

      public virtual void Go()
      {
         OnAnnounce(new Report(this, "Go"));

         // Cleared before the thread starts, so Work does not begin with the finish flag left from
         // construction or a previous Halt.
         Finish = false;
         Start();
      }

      public virtual void Halt()
      {
         OnAnnounce(new Report(this, "Halt"));

         Stop();
         // Join blocks until the worker thread ends, so Halt returns only after Work and EndWork
         // are done.
         Join();
      }

      public virtual void Join()
      {
         OnAnnounce(new Report(this, "Join"));

         // The worker lock is held for the whole join, so a Start on another thread waits until
         // this thread ends. Clearing the reference makes a second Join a no-op.
         lock (m_workerLock)
         {
            if (WorkerThread != null)
            {
               WorkerThread.Join();
               WorkerThread = null;
            }
         }
      }

      public virtual void Execute()
      {
         OnAnnounce(new Report(this, "Execute"));

         Go();
         Join();
      }

      #endregion

      #region ILifecycle Members

      public virtual event System.EventHandler<System.EventArgs> BeginWork;

      protected virtual void StartWorker()
      {
         // The outer catch keeps exceptions from escaping the worker thread, where an unhandled
         // exception would end the process. Each one becomes an Error report carrying its stack
         // trace.
         try
         {
            OnBeginWork();
            try
            {
               Work();
            }
            finally
            {
               // EndWork runs in finally, so it follows a failed Work too; if it also throws, its
               // exception replaces the one from Work. A failure in OnBeginWork skips both Work
               // and EndWork.
               OnEndWork();
            }
         }
         catch (System.Exception exception)
         {
            OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Internal, exception.Message, exception.StackTrace));
         }

         System.GC.KeepAlive(this);
      }

      protected virtual void OnBeginWork()
      {
         try
         {
            // BeginWork is announced before its subscribers run; OnEndWork uses the reverse order.
            OnAnnounce(new Report(this, "BeginWork"));

            if (BeginWork != null)
            {
               BeginWork(this, System.EventArgs.Empty);
            }
         }
         catch (System.Exception exception)
         {
            // StartupError and its report come first. The rethrow then makes StartWorker skip Work
            // and report the same exception again at Error level.
            OnStartupError(exception);
            throw;
         }
      }

      public virtual event System.EventHandler<System.EventArgs> EndWork;

      protected virtual void OnEndWork()
      {
         try
         {
            if (EndWork != null)
            {
               EndWork(this, System.EventArgs.Empty);
            }
            OnAnnounce(new Report(this, "EndWork"));
         }
         catch (System.Exception exception)
         {
            OnShutdownError(exception);
            throw;
         }
      }

      public virtual event System.EventHandler<ExceptionEventArgs> StartupError;

      protected virtual void OnStartupError(System.Exception exception)
      {
         try
         {
            if (StartupError != null)
            {
               StartupError(this, new ExceptionEventArgs(exception));
            }
         }
         finally
         {
            // This runs in finally, so the report is sent even when a StartupError subscriber
            // throws. That subscriber's exception then continues out to StartWorker.
            string message = string.Format(CultureInfo.InvariantCulture, "Startup exception raised: {0}", exception.Message);

            OnAnnounce(new Report(ReportLevelType.Error, this, PrivacyLevelType.Internal, message, exception.StackTrace));
         }

         System.GC.KeepAlive(this);
      }

      public virtual event System.EventHandler<ExceptionEventArgs> ShutdownError;

      protected virtual void OnShutdownError(System.Exception exception)
      {
         try
         {
            if (ShutdownError != null)
            {
               ShutdownError(this, new ExceptionEventArgs(exception));
            }
         }
         finally
         {
            string message = string.Format(CultureInfo.InvariantCulture, "Shutdown exception raised: {0}", exception.Message);

            // Shutdown failures are reported as Warning, while startup failures are reported as
            // Error.
            OnAnnounce(new Report(ReportLevelType.Warning, this, PrivacyLevelType.Internal, message, exception.StackTrace));
         }

         System.GC.KeepAlive(this);
      }

      public virtual event System.EventHandler<ExceptionEventArgs> FatalErrorOccured;

      protected virtual void raise_FatalErrorOccured(object sender, ExceptionEventArgs e)
      {
         // Raises FatalErrorOccured with the caller's own sender and args; with no subscribers it
         // does nothing.
         if (FatalErrorOccured != null)
         {
            FatalErrorOccured(sender, e);
         }
      }

      #endregion

      #endregion
   }
}
