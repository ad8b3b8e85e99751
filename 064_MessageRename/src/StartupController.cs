/*
 * Bundles two library startup controllers behind one IDisposable so Program can hold both in a
 * single using block. Both are created in the constructor, controllerBatchFiling first, and
 * disposed in the reverse order.
 */
namespace MessageRename
{
    using System;
    using System.Reflection;
    using Cyredor.Search.Mm;
    using Pellenex.ValvaRo.BatchFiling;

    internal class StartupController : IDisposable
    {
        private readonly string application;
        private readonly Assembly assembly;
        private readonly Pellenex.ValvaRo.BatchFiling.StartupController controllerBatchFiling;
        private readonly Cyredor.Search.Mm.StartupController controllerSearch;
        private bool disposed;

        public StartupController(string application, Assembly assembly)
            : base()
        {
            this.application = application;
            this.assembly = assembly;

            this.controllerBatchFiling = new Pellenex.ValvaRo.BatchFiling.StartupController(this.application, this.assembly);
            this.controllerSearch = new Cyredor.Search.Mm.StartupController();
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Disposal happens once: the disposed flag makes repeated Dispose calls do nothing,
            // and a call with disposing false does nothing either.
            if (disposing && !this.disposed)
            {
                if (this.controllerSearch != null)
                {
                    this.controllerSearch.Dispose();
                }

                if (this.controllerBatchFiling != null)
                {
                    this.controllerBatchFiling.Dispose();
                }

                this.disposed = true;
            }
        }
    }
}
