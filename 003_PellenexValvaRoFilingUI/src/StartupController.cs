/*
 * Reference-counted startup: the first instance creates three shared library controllers, and
 * disposing the last instance disposes them.
 */
namespace Pellenex.ValvaRo.FilingUI
{
  using System;
  using System.Reflection;

  public class StartUpController : IDisposable
  {
    private static int references = 0;
    private static Cyredor.DmLib.Clr.StartupController dmlibStartupController;
    private static Cyredor.Search.Mm.StartupController valvaRoSearchUtilitiesController;
    private static Pellenex.ValvaRo.CacheFiler.StartupController controllerCacheFiler;
    private bool disposed = false;

    public StartUpController(string application, Assembly assembly)
    {
      // Post-increment: only the instance that finds the count at zero creates the shared
      // controllers; later ones just add to the count.
      if (references++ == 0)
      {
        StartUpController.dmlibStartupController = new Cyredor.DmLib.Clr.StartupController(application, assembly);
        StartUpController.valvaRoSearchUtilitiesController = new Cyredor.Search.Mm.StartupController();
        StartUpController.controllerCacheFiler = new Pellenex.ValvaRo.CacheFiler.StartupController(application, assembly);
      }
    }

    public void Dispose()
    {
      this.Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        // The flag keeps a second Dispose call on this instance from decrementing the shared count
        // again.
        if (!this.disposed)
        {
          // When this drops the count to zero, controllers are disposed in reverse of their
          // creation order.
          if (--StartUpController.references == 0)
          {
            if (controllerCacheFiler != null)
              controllerCacheFiler.Dispose();

            if (valvaRoSearchUtilitiesController != null)
              valvaRoSearchUtilitiesController.Dispose();

            if (dmlibStartupController != null)
              dmlibStartupController.Dispose();
          }

          this.disposed = true;
        }
      }
    }
  }
}
