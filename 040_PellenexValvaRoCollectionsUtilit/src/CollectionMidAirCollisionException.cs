using System;

namespace Pellenex.ValvaRo.Collections.Utilities
{
	/// <summary>
	/// Thrown when a collection is saved after someone else changed it since it was loaded.
	/// </summary>
	[Serializable]
	public class CollectionMidAirCollisionException : Exception
	{
		public CollectionMidAirCollisionException()
			: base("The collection was changed by another user after it was loaded.")
		{
		}
	}
}
