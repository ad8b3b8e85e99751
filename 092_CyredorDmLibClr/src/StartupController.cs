using System;
using System.Reflection;

namespace Cyredor.DmLib.Clr
{
  /// <summary>
  /// The reference-counted start-up interface of DmLib. Each instance is one user of the library;
  /// the count is process-wide. The managed library has no native module to load for the first
  /// user or to free after the last, so the count is all it keeps.
  /// </summary>
  public sealed class StartupController : IDisposable
  {
    static private int references = 0;

    private bool disposed;

    /// <param name="application">The application identity.</param>
    /// <param name="assembly">The main assembly of the application.</param>
    public StartupController( string application, Assembly assembly )
    {
      references++;
    }

    public void Dispose()
    {
      // The flag stops repeat calls on one instance from decrementing the count twice.
      if( !this.disposed )
      {
        references--;
        this.disposed = true;
      }
      GC.SuppressFinalize( this );
    }
  }
}
