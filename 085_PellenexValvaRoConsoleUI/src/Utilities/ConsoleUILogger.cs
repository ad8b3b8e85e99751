/*
 * Supplies one shared logger for the console UI, writing under the title ConsoleUI and created
 * lazily with double-checked locking. ReleaseCurrentInstance disposes it and clears the field, so
 * the next Instance access builds a fresh logger.
 */
using Pellenex.Diagnostics;

namespace Pellenex.ValvaRo.ConsoleUI.Utilities
{
	public class ConsoleUILogger : Logger
	{
		private static volatile ConsoleUILogger uniqueLoggerInstance;
		private static object syncRoot = new object();

		private ConsoleUILogger ( string logFileTitle )
			: base ( logFileTitle )
		{
		}

		public static ConsoleUILogger Instance
		{
			get
			{
				if ( uniqueLoggerInstance == null )
				{
					lock ( syncRoot )
					{
						if ( uniqueLoggerInstance == null )
						{
							uniqueLoggerInstance = new ConsoleUILogger ( "ConsoleUI" );
						}
					}
				}

				return uniqueLoggerInstance;
			}
		}

		public static void ReleaseCurrentInstance ()
		{
			if ( uniqueLoggerInstance != null )
			{
				lock ( syncRoot )
				{
					if ( uniqueLoggerInstance != null )
					{
						uniqueLoggerInstance.Dispose ();
						uniqueLoggerInstance = null;
					}
				}
			}
		}
	}
}
