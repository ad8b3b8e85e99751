namespace Pellenex.ValvaRo.Workflow
{
  using System;
  using System.Reflection;


  /// <summary>
  /// Starts the shared batch filing services for the first instance created
  /// and disposes of them when the last instance is disposed.
  /// </summary>
  public class StartupController : IDisposable
  {
    private static int references;
    private static Pellenex.ValvaRo.BatchFiling.StartupController batchFilingStartupController;
    private bool disposed = false;

    /// <summary>
    /// Creates an instance of the start up controller class.
    /// </summary>
    public StartupController(string application, Assembly assembly)
    {
      // The post-increment means only the first instance creates the shared controller.
      if (references++ == 0)
      {
        batchFilingStartupController = new Pellenex.ValvaRo.BatchFiling.StartupController(application, assembly);
      }
    }

    public void Dispose()
    {
      // Call the private Dispose(bool) helper and indicate 
      // that we are explicitly disposing
      this.Dispose(true);

      // Tell the garbage collector that the object doesn't require any
      // cleanup when collected since Dispose was called explicitly.
      GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing)
    {
      // The disposed flag lets repeated Dispose calls decrement the shared count only once.
      if (disposing && !disposed)
      {
        // Only the last live instance releases the shared controller; earlier disposals just lower
        // the count.
        if (--references == 0)
        {
          if (batchFilingStartupController != null)
            batchFilingStartupController.Dispose();
        }

        disposed = true;
      }
    }
  }
}
