/*
 * Polls a set of items on a background worker and lets subclasses decide per item whether to raise
 * ItemChanged. The constructor starts the worker, which calls Watch for each item, sleeps 15
 * seconds and repeats until Dispose cancels it. Handlers run on the worker thread and must marshal
 * to the UI themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Pellenex.ValvaRo.Collections.Utilities.Model;
using ValvaRo.LocationsStatus.Utilities;


namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	internal abstract class FileSystemWatcher<T> : IDisposable
	{
		private BackgroundWorker worker;
		private readonly IEnumerable items;

		public event EventHandler<ItemEventArgs<T>> ItemChanged;

		protected abstract void Watch(object item);

		protected FileSystemWatcher(IEnumerable items)
		{
			this.items = items;
			StartWorker();
		}

		~FileSystemWatcher()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
				if (worker != null)
				{
					worker.CancelAsync();
					worker.Dispose();
				}
		}

		protected virtual void OnChanged(T item, LocationStatus status)
		{
			var handler = ItemChanged;
			handler?.Invoke(this, new ItemEventArgs<T>(item, status));
		}

		protected virtual void CollectionOnChanged(T item, CollectionStatus status)
		{
			var handler = ItemChanged;
			handler?.Invoke(this, new ItemEventArgs<T>(item, status));
		}

		private void StartWorker()
		{
            worker = new BackgroundWorker();
            worker.DoWork += Worker_DoWork;
			worker.WorkerSupportsCancellation = true;
			worker.RunWorkerAsync();
		}

		private void Worker_DoWork(object sender, DoWorkEventArgs e)
		{
			while (true)
			{
				foreach (var item in items)
				{
					// Cancellation is seen only here, so after Dispose the worker can still finish
					// one Watch call or its sleep.
					if (worker.CancellationPending)
					{
						e.Cancel = true;
						return;
					}
					Watch(item);
				}
				Thread.Sleep(15 * 1000);
			}
		}
	}
}
