using System;

namespace Pellenex.ValvaRo.Collections.Utilities.IO
{
	/// <summary>
	/// Thrown when a written collection file does not match the collection schema.
	/// </summary>
	[Serializable]
	public class ValidationFailedException : Exception
	{
		public ValidationFailedException(string message)
			: base(message)
		{
		}
	}
}
