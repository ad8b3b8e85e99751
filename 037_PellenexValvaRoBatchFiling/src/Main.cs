/*
 * Wraps MAPI startup and a MAPI session as disposable objects. StartupController instances share a
 * static reference count and module handle, and the release that brings the count to zero cleans
 * up MAPI and frees the module. Session holds a CMapiSession wrapper and releases it on dispose.
 * MovableHandle transfers an eight-byte value between handles and zeroes the source.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Cyredor.Mapi;

namespace Pellenex.ValvaRo.BatchFiling {
  public sealed partial class StartupController : IDisposable {
    private static unsafe HINSTANCE__* m_assemblyModule;
    /// <summary>
    /// Shared by all instances; CleanupMapi and FreeLibrary run only when a release brings this to
    /// exactly zero.
    /// </summary>
    private static int m_References = 0;

    private bool m_disposed = false;

    public StartupController(string application, Assembly assembly, bool miniDump) {
      initialise(application, assembly, miniDump);
    }

    public StartupController(string application, Assembly assembly) {
      initialise(application, assembly, false);
    }

    private void Destroy() {
      Release();
    }

    private unsafe void Release() {
      // The flag makes repeated Dispose calls harmless, so each instance decrements the shared
      // count at most once.
      if (!m_disposed) {
        m_References--;
        if (m_References == 0) {
          CleanupMapi();
          FreeLibrary(m_assemblyModule);
        }
        m_disposed = true;
      }
    }

    [HandleProcessCorruptedStateExceptions]
    protected void Dispose(bool disposing) {
      if (disposing) {
        Release();
      }
      else {
        Release();
      }
    }

    public void Dispose() {
      Dispose(true);
      System.GC.SuppressFinalize(this);
    }
  }

  public sealed partial class Session : IDisposable {
    private CMapiSession m_pWrapper;

    public Session()
    {
      this.m_pWrapper = new CMapiSession();
      // Keeps this instance reachable until the session is stored.
      GC.KeepAlive((object) this);
    }

    private void Destroy() {
      ReleaseWrapper();
    }

    [HandleProcessCorruptedStateExceptions]
    protected void Dispose(bool disposing) {
      if (disposing) {
        ReleaseWrapper();
      }
      else {
        ReleaseWrapper();
      }
    }

    public void Dispose() {
      Dispose(true);
      System.GC.SuppressFinalize(this);
      System.GC.KeepAlive(this);
    }
  }
}

[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct MovableHandle
{
  private long value;

  public static unsafe void Move(MovableHandle* target, MovableHandle* source)
  {
    // Ownership moves to target and source is zeroed, so only one handle holds the value; a null
    // target leaves source unchanged.
    if (target != null)
    {
      target->value = source->value;
      source->value = 0L;
    }
  }
}

[StructLayout(LayoutKind.Sequential, Size = 4)]
internal struct HINSTANCE__
{
  private int nf;
}
