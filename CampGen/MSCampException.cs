/*
 * Gives the tool one exception type, carrying a plain message, for invalid entity data and failed
 * database connections.
 */
using System;

namespace Microsoft.CommerceServer.Test.CampGen
{
	/**
	 * MSCampException: A general campaign related exception.
	 */
	public class MSCampException : ApplicationException
	{
		private string	campMessage = null;

		/** 
		 * message: exception error message string.
		 */
		public MSCampException (string message) : base (message)
		{
			campMessage = message;
		}
	}
}
