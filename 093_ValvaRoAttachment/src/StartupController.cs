using System;

namespace Pellenex.ValvaRo.Attachment
{
  /// <summary>
  /// The reference-counted start-up interface of the attachment filer. Each instance is one user;
  /// the count is process-wide. The managed filer has no native module to load for the first user
  /// or to free after the last, so the count is all it keeps.
  /// </summary>
  public sealed class StartupController : IDisposable
  {
    static private int references = 0;

    private bool disposed;

    public StartupController()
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
