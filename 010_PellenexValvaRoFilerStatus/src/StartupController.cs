/*
 * Shares one cache-filer controller among all instances by reference counting. The first instance
 * constructed creates it with the given application name and assembly, and later instances only
 * raise the count. Each instance's Dispose lowers the count once, and the instance that brings the
 * count to zero disposes the shared controller.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using Pellenex.Diagnostics;

using MMCacheFilerController = Pellenex.ValvaRo.CacheFiler.StartupController;

namespace Pellenex.ValvaRo.Filer.Status
{
	/// <summary>
	/// Controller interface for starting the Filer part of ValvaRo.
	/// </summary>
	public class StartupController : IDisposable
	{
		#region Locals

		/// <summary>
		/// Static, so the count spans every instance in the process.
		/// </summary>
		private static int references;

		private static MMCacheFilerController controllerCacheFiler;

		private bool disposed;

		#endregion Locals

		[SuppressMessage("Microsoft.Design", "CA1062:Validateargumentsofpubliconlycallablemethods", Justification = "Keep it simple for external developers.")]
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "Would not want to call Dispose.")]
		public StartupController(
			string application,
			System.Reflection.Assembly assembly)
		{
			// Post-increment tests the old value, so only the change from 0 to 1 creates the
			// controller.
			if (references++ == 0)
			{
				controllerCacheFiler = new MMCacheFilerController(application, assembly);
			}
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		[SuppressMessage("Microsoft.Usage", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "<Pending>")]
		[SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "<Pending>")]
		[SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Other threads may be stuck waiting for communication with the .exe")]
		[SuppressMessage("Microsoft.Design", "CA1062:Validateargumentsofpubliconlycallablemethods", Justification = "Checked thoroughly already.")]
		private void Dispose(bool disposing)
		{
			if (disposing)
			{
				// The flag makes repeated Dispose calls on one instance decrement the shared count
				// only once.
				if (!disposed)
				{
					// Pre-decrement tests the new value, so only the last outstanding instance
					// disposes the controller.
					if (--references == 0)
					{
						if (controllerCacheFiler != null) controllerCacheFiler.Dispose();
					}
					disposed = true;
				}
			}
		}
	}
}
