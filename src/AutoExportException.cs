/*
 * Exception type for the auto-export code, carrying a message and, optionally, the exception that
 * caused it.
 */
using System;

namespace DalleRex.Export
{
    public class AutoExportException : ApplicationException
	{
		public AutoExportException(string astrMessage) : base(astrMessage)
		{
		}

		public AutoExportException(string astrMessage, Exception ainnerException): base(astrMessage, ainnerException)
		{
		}
	}
}
