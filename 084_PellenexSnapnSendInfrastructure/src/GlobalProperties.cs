/*
 * One eagerly created instance holds mutable process-wide state: whether shutdown should be
 * aborted and which startup mode applies, starting as false and StartApplication.
 */
namespace Pellenex.SnapnSend.Infrastructure
{
	public class GlobalProperties
	{
		#region Constructors

		private GlobalProperties()
		{
			AbortShutdown = false;
			StartupMode = StartupMode.StartApplication;
		}

		#endregion


		#region Class Properties

		public static GlobalProperties Instance
		{
			get { return _instance; }
		}

		#endregion


		#region Instance Properties

		public bool AbortShutdown
		{
			get;
			set;
		}

		public StartupMode StartupMode
		{
			get;
			set;
		}

		#endregion


		#region Fields

		private static readonly GlobalProperties _instance = new GlobalProperties();

		#endregion
	}
}
