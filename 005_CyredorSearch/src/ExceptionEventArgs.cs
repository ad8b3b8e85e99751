using System;

namespace Cyredor.Search
{
	//
	// Provides data about an exception that has occurred which needs to be logged in
	// a generic way
	public class ExceptionEventArgs : EventArgs
	{
		//
		// Initializes a new instance of the ExceptionEventArgs class
		//
		// Parameters:
		//	exception:
		//		Exception that has occurred
		public ExceptionEventArgs(Exception exception)
		{
			// A null exception is stored as passed; no check is made.
			m_exception = exception;
		}

		//
		// Gets the exception that has occurred
		public Exception Exception
		{
			get
			{
				return m_exception;
			}
		}

		//
		// Exception that has occurred
		private Exception m_exception;
	}
}
