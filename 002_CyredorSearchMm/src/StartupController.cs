namespace Cyredor.Search.Mm
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.ExceptionServices;
  using System.Runtime.InteropServices;
  using Pellenex.Diagnostics;

    /// <summary>
    /// Each instance adds one to a static reference count shared by all instances. MAPI start-up is
    /// tracked per thread by Windows thread id, so a thread that initialised MAPI must call
    /// TerminateMapi itself.
    /// </summary>
    public sealed class StartupController : IDisposable
    {
      #region Constructors
      public StartupController()
      {
        Initialise ();
      } // StartupController
    #endregion Constructors

      [HandleProcessCorruptedStateExceptions]
      protected void Dispose (
        bool disposing)
      {
        if (disposing)
          Destroy ();
        else
          Release ();
      } // Dispose

      private void Destroy()
      {
        Release ();
      } // Destroy

      private void Release()
      {
        // The flag makes repeat calls do nothing, so one instance takes the count down only once.
        if (!m_disposed)
        {
          m_References -= 1;

          // When the last instance goes, any thread id still in the set has no matching
          // TerminateMapi. This is only reported, and the ids stay in the set.
          if ((m_References == 0) && (m_mapiInitialisedThreads.Count > 0))
            OnMapiInitialisationLeak();

          m_disposed = true;
        } // If.
      } // Release

      public static event EventHandler<EventArgs> InitialisingMapi;
      public static event EventHandler<EventArgs> InitialisedMapi;
      /// <summary>
      /// Call this event handler if the user tries to initialise MAPi
      /// when it is already initialised.
      /// </summary>
      public static event EventHandler<EventArgs> DuplicateMapiInitialisation;
      public static event EventHandler<EventArgs> TerminatingMapi;
      public static event EventHandler<EventArgs> TerminatedMapi;
      public static event EventHandler<EventArgs> UnnecessaryMapiTermination;
      public static event EventHandler<EventArgs> MapiInitialisationLeak;
      /// <summary>
      /// Call this event handler if there is an access violation (outside MMSearch)
      /// while uninitialising MAPI.
      /// </summary>
      public static event EventHandler<EventArgs> MapiUninitialisationCrash;
      public static event EventHandler<EventArgs> InitialisingSession;
      public static event EventHandler<EventArgs> InitialisedSession;
      public static event EventHandler<EventArgs> TerminatingSession;
      public static event EventHandler<EventArgs> TerminatedSession;

      /// <summary>
      /// On .NET Framework 4.x this attribute lets an access violation from MAPIUninitialize reach
      /// the catch below, instead of ending the process.
      /// </summary>
      [HandleProcessCorruptedStateExceptions]
      public static void TerminateMapi()
      {
        OnTerminatingMapi ();

        // Locking the set keeps the check and the removal together when several threads terminate
        // at once.
        lock (m_mapiInitialisedThreads)
        {
          // MAPI ties initialisation to the native thread, so the OS thread id is the key, not the
          // managed thread id.
          uint threadId = GetCurrentThreadId();

          // A thread not in the set makes no native call and raises only
          // UnnecessaryMapiTermination.
          if (m_mapiInitialisedThreads.Contains (threadId))
          {
            try
            {
              MAPIUninitialize();
            }
            catch (AccessViolationException)
            {
              // The crash is reported and swallowed, so the caller carries on.
              OnMapiUninitialisationCrash ();
            } // Catch.

            // Removal runs after the try, whether or not uninitialising crashed, so a crashed
            // thread is not later counted as a leak.
            m_mapiInitialisedThreads.Remove(threadId);
            OnTerminatedMapi ();
          }
          else
            OnUnnecessaryMapiTermination ();
        }
      } // TerminateMapi

      /// <summary>
      /// Initialises MAPI on the calling thread. A thread already in the set makes no native call
      /// and raises only DuplicateMapiInitialisation.
      /// </summary>
      public static void InitialiseMapi()
      {
        OnInitialisingMapi ();

        lock (m_mapiInitialisedThreads)
        {
          uint threadId = GetCurrentThreadId();

          if (m_mapiInitialisedThreads.Contains (threadId))
            OnDuplicateMapiInitialisation ();
          else
          {
            // A failed initialisation throws and leaves the thread out of the set.
            Marshal.ThrowExceptionForHR (MAPIInitialize (IntPtr.Zero));
            m_mapiInitialisedThreads.Add (threadId);
            OnInitialisedMapi ();
          }
        }
      } // InitialiseMapi

      /// <summary>
      /// Opens the shared session and its address book; one already open is kept.
      /// </summary>
      public static void InitialiseSession()
      {
        OnInitialisingSession ();

        if (m_mapiSession == null)
        {
          m_mapiSession = new Cyredor.Mapi.CMapiSession ();
          m_addressBook = new Cyredor.Mapi.CCachedAddressBook (m_mapiSession);
        }

        OnInitialisedSession ();
      } // InitialiseSession

      /// <summary>
      /// Closes the shared session and its address book.
      /// </summary>
      public static void TerminateSession()
      {
        OnTerminatingSession ();

        m_addressBook = null;
        m_mapiSession = null;

        OnTerminatedSession ();
      } // TerminateSession

      #region Event raisers
      private static void Initialise()
      {
        int oldReferenceCount = m_References;
        m_References += 1;

        // Only the first instance, taking the count from 0 to 1, creates a new empty set. Later
        // instances share that set.
        if (oldReferenceCount == 0)
        {
          m_mapiInitialisedThreads = new System.Collections.Generic.HashSet<uint>();
        }
      } // Initialise

      private static void OnInitialisingMapi ()
      {
        // Copying the delegate first means a handler removed on another thread between the check
        // and the call cannot cause a NullReferenceException. The events are static, so every
        // raiser passes a null sender.
        EventHandler<EventArgs> local_InitialisingMapi = InitialisingMapi;

        if (local_InitialisingMapi != null)
          local_InitialisingMapi(null, EventArgs.Empty);
      } // OnInitialisingMapi

      private static void OnInitialisedMapi ()
      {
        EventHandler<EventArgs> localInitialisedMapi = InitialisedMapi;
        if (localInitialisedMapi != null)
          localInitialisedMapi (null, EventArgs.Empty);
      }

      private static void OnDuplicateMapiInitialisation ()
      {
        EventHandler<EventArgs> local_InitialisingMapi = DuplicateMapiInitialisation;

        if (local_InitialisingMapi != null)
          local_InitialisingMapi(null, EventArgs.Empty);
      } // OnDuplicateMapiInitialisation

      private static void OnTerminatingMapi()
      {
        EventHandler<EventArgs> local_TerminatingMapi = TerminatingMapi;

        if (local_TerminatingMapi != null)
          local_TerminatingMapi(null, EventArgs.Empty);
      } // OnTerminatingMapi

      private static void OnTerminatedMapi()
      {
        EventHandler<EventArgs> local_TerminatedMapi = TerminatedMapi;

        if (local_TerminatedMapi != null)
          local_TerminatedMapi(null, EventArgs.Empty);
      } // OnTerminatedMapi

      private static void OnUnnecessaryMapiTermination()
      {
        EventHandler<EventArgs> local_MapiTerminated = UnnecessaryMapiTermination;

        if (local_MapiTerminated != null)
          local_MapiTerminated(null, EventArgs.Empty);
      } // OnUnnecessaryMapiTermination

      private static void OnMapiInitialisationLeak()
      {
        EventHandler<EventArgs> local_MapiInitialisationLeak = MapiInitialisationLeak;

        if (local_MapiInitialisationLeak != null)
          local_MapiInitialisationLeak(null, EventArgs.Empty);
      } // OnMapiInitialisationLeak

      private static void OnMapiUninitialisationCrash()
      {
        EventHandler<EventArgs> local_MapiUninitialisationCrash = MapiUninitialisationCrash;

        if (local_MapiUninitialisationCrash != null)
          local_MapiUninitialisationCrash(null, EventArgs.Empty);
      } // OnMapiUninitialisationCrash

      private static void OnInitialisingSession()
      {
        EventHandler<EventArgs> local_InitialisingSession = InitialisingSession;

        if (local_InitialisingSession != null)
          local_InitialisingSession(null, EventArgs.Empty);
      } // OnInitialisingSession

      private static void OnInitialisedSession()
      {
        EventHandler<EventArgs> local_MapiSessionInitialised = InitialisedSession;

        if (local_MapiSessionInitialised != null)
          local_MapiSessionInitialised(null, EventArgs.Empty);
      } // OnInitialisedSession

      private static void OnTerminatingSession()
      {
        EventHandler<EventArgs> local_TerminatingSession = TerminatingSession;

        if (local_TerminatingSession != null)
          local_TerminatingSession(null, EventArgs.Empty);
      } // OnTerminatingSession

      private static void OnTerminatedSession()
      {
        EventHandler<EventArgs> local_SessionTerminated = TerminatedSession;

        if (local_SessionTerminated != null)
          local_SessionTerminated(null, EventArgs.Empty);
      } // OnTerminatedSession
      #endregion Event raisers

      #region Properties
      public static Cyredor.Mapi.CCachedAddressBook AddressBook
      {
        get
        {
          return m_addressBook;
        } // get
      } // AddressBook

      public static Cyredor.Mapi.CMapiSession Session
      {
        get
        {
          return m_mapiSession;
        } // get
      } // Session
      #endregion Properties

      #region Native methods
      [DllImport("kernel32.dll")]
      private static extern uint GetCurrentThreadId();

      // MAPI is the host Outlook's and is loaded with it, so a thread has no MAPI library of its
      // own to load or unload: initialising succeeds (S_OK) and the per-thread bookkeeping above
      // is what remains.
      private static int MAPIInitialize(IntPtr lpMapiInit)
      {
        return 0;
      }

      private static void MAPIUninitialize()
      {
      }
      #endregion Native methods

      /// <summary>
      /// Object is initialised in respect of MAPI Session if this counting variable is greater than zero.
      /// </summary>
      static HashSet<uint>        m_mapiInitialisedThreads;
      /// <summary>
      /// Number of constructed instances not yet disposed.
      /// </summary>
      static int                  m_References;
      static Cyredor.Mapi.CCachedAddressBook m_addressBook;
      static Cyredor.Mapi.CMapiSession m_mapiSession;

      bool                        m_disposed;

      #region IDisposable Members

      public void Dispose()
      {
        // Take yourself off the Finalization queue
        // to prevent finalization code for this object
        // from executing a second time.
        Dispose (true);
        GC.SuppressFinalize (this);
      } // Dispose

      #endregion
    } // class StartupController
}
