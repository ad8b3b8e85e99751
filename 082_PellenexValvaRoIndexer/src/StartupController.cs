namespace Pellenex.ValvaRo.Indexer
{
	using System;
	using Cyredor.Search.Mm;

	/// <summary>
	/// Implements a class that controls the indexer and the valvaro
	/// search implementations for the shutdown.
	/// <para>
	/// The effect of this class is that the indexer can be started directly
	/// from the Add-in without needing B90s to start it.
	/// </para>
	/// </summary>
	public class StartupController : IDisposable
	{
		/// <summary>
		/// The number of instances created.
		/// </summary>
		private static int references;

		/// <summary>
		/// The valvaro search startup controller.
		/// </summary>
		private static Cyredor.Search.Mm.StartupController valvaRoSearchStartupController;

		/// <summary>
		/// The indexer controller.
		/// </summary>
		private static Pellenex.ValvaRo.Indexer.Components.StartupController indexerController;

		/// <summary>
		/// A value to indicate the disposed state, true if disposed, false
		/// otherwise.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Initializes a new instance of the
		/// <see cref="StartupController"/>
		/// class.
		/// </summary>
		public StartupController()
		{
			// On the first instantiation then reference the controllers.
			if (references++ == 0)
			{
				// The static count makes every instance share one pair of controllers; only the
				// first instance creates them.
				valvaRoSearchStartupController = new Cyredor.Search.Mm.StartupController();
				indexerController = new Pellenex.ValvaRo.Indexer.Components.StartupController();
			}
		}

		/// <summary>
		/// Dispose of resources.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// A dispose implementation method.
		/// </summary>
		/// <param name="disposing">
		/// True if the Dispose method is being called, false otherwise.
		/// </param>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing && !this.disposed)
			{
				// Only the last live instance disposes the shared controllers, and the disposed
				// flag keeps a repeated Dispose from decrementing twice. An instance created later
				// finds the count at zero and creates fresh controllers.
				if (--references == 0)
				{
					// dispose of the indexer controller if required
					if (indexerController != null)
					{
						indexerController.Dispose();
					}

					// dispose of the valvaro search controller if required
					if (valvaRoSearchStartupController != null)
					{
						valvaRoSearchStartupController.Dispose();
					}
				}

				this.disposed = true;
			}
		}

		/// <summary>
		/// Checks the disposed state of this instance.
		/// </summary>
		private void CheckDisposed()
		{
			// Throw an ObjectDisposedException if the object has been disposed
			// (disposed) so that users of the object know it's definitely been
			// disposed (not just slow performance).
			if (this.disposed)
			{
				throw new ObjectDisposedException(this.GetType().FullName);
			}
		}
	}
}
