/*
 * Reference-counts one shared Cyredor search startup controller. The first instance constructed
 * creates it, and disposing the last live instance disposes it.
 */
using System;

namespace Pellenex.ValvaRo.Indexer.Components
{
	public class StartupController : IDisposable
	{
		public StartupController()
		{
			if (references++ == 0)
			{
				valvaRoSearchStartupController = new Cyredor.Search.Mm.StartupController();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The disposed flag stops a repeated Dispose call from decrementing the shared count
			// twice.
			if (disposing && !this.disposed)
			{
				if (--references == 0)
				{
					valvaRoSearchStartupController.Dispose();
				}
				this.disposed = true;
			}
		}

		private static int references;
		private static Cyredor.Search.Mm.StartupController valvaRoSearchStartupController;
		bool disposed;
	}
}
