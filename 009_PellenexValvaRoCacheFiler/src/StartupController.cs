using System;
using System.Reflection;
using Cyredor.DmLib.Clr;
using Pellenex.ValvaRo.Attachment;

namespace Pellenex.ValvaRo.CacheFiler
{
  /// <summary>
  /// A wrapper around various CLR Startup initialization
  /// </summary>
  public class StartupController : IDisposable
  {
    /// <summary>
    /// Process-wide count of live instances; the shared controllers exist while it is above zero.
    /// </summary>
    static private int references = 0;
    static private Cyredor.DmLib.Clr.StartupController controllerDML;
    static private Pellenex.ValvaRo.Attachment.StartupController controllerAttachment;

    /// <summary>
    /// The constructor. The shared controllers are created only for
    /// the first instance; later instances just add a reference.
    /// </summary>
    /// <param name="application">The Unmanaged Controller Name (CMControl, MMControl etc).</param>
    /// <param name="assembly">The assembly of the Unmanaged Controller, which will contain
    /// the interface definitions for ICMControl, IMMControl etc.</param>
    public StartupController( string application, Assembly assembly )
    {
      // Only the instance that raises the count from zero creates the controllers.
      if( references++ == 0 )
      {
        controllerDML = new Cyredor.DmLib.Clr.StartupController( application, assembly );
        controllerAttachment = new Pellenex.ValvaRo.Attachment.StartupController();
      }
    }

    public void Dispose()
    {
      Dispose( true );
      GC.SuppressFinalize( this );
    }

    private void Dispose( bool disposing )
    {
      // The flag stops repeat calls on one instance from decrementing the count twice.
      if( disposing && !this.disposed )
      {
        // The last instance disposes both, in reverse creation order; a later constructor then
        // creates fresh ones.
        if( --references == 0 )
        {
          if( controllerAttachment != null )
          {
            controllerAttachment.Dispose();
          }
          if( controllerDML != null )
          {
            controllerDML.Dispose();
          }
        }
        this.disposed = true;
      }
    }

    private bool disposed;
  }
}
