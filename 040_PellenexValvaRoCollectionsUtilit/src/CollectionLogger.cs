using System;
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// The collections log: one Logger named "Collections" per process, made on first use and
	/// released by ReleaseCurrentInstance (the next use makes a new one).
	/// </summary>
	public class CollectionLogger
	{
		private static readonly object instanceLock = new object();
		private static CollectionLogger instance;
		private readonly Logger logger = new Logger("Collections");

		private CollectionLogger()
		{
		}

		public static CollectionLogger Instance
		{
			get
			{
				lock (instanceLock)
				{
					return instance ?? (instance = new CollectionLogger());
				}
			}
		}

		public static void ReleaseCurrentInstance()
		{
			lock (instanceLock)
			{
				if (instance != null)
				{
					instance.logger.Dispose();
					instance = null;
				}
			}
		}

		public void Log(string message)
		{
			this.logger.Log(message, string.Empty);
		}

		public void Log(string message, string data, ReportLevelType reportType = ReportLevelType.Info)
		{
			this.logger.Log(message, data, reportType);
		}

		public void Log(string message, Exception ex, ReportLevelType reportType = ReportLevelType.Info)
		{
			this.logger.Log(message, ex, reportType);
		}

		public void Flush()
		{
			this.logger.Flush();
		}
	}
}
