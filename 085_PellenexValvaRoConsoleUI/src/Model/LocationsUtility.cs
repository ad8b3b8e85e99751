namespace Pellenex.ValvaRo.ConsoleUI.Model
{
	using Pellenex.ValvaRo.StoresDb;

	using System;
	using System.Data.SQLite;

	/// <summary>
	/// Class which contains all the utility methods related to Locations.
	/// </summary>
	public class LocationsUtility : IDisposable
	{
		/// <summary>
		/// Created in the constructor and owned by this object. It is released only through
		/// Dispose.
		/// </summary>
		private Stores stores;
		private bool disposed; // To detect redundant calls

		/// <summary>
		/// The default constructor.
		/// </summary>
		public LocationsUtility()
		{
			stores = new Stores();
		}

		/// <summary>
		/// This mehtod gets the belonging collection path to the given store guid.
		/// </summary>
		/// <param name="storeGuid"></param>
		/// <returns></returns>
		public string GetCollectionPath(string storeGuid)
		{
			return stores.GetStoreCollection(storeGuid);
		}

		#region Dispose methods
		/// <summary>
		/// Method to dispose the unmanaged resource manually.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Repeated calls do nothing. With disposing false nothing is released, since stores is
		/// managed.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			// Dispose managed resources once, only when disposing.
			if (disposing && !this.disposed)
			{
				// Dispose managed resources.
				if (stores != null)
				{
					stores.Dispose();
				}
				// Note disposing has been done.
				disposed = true;
			}
		}
		#endregion
	}
}
