/*
 * Abstract common base, so callers can catch every sync-specific error in one place.
 */
using System;

namespace MelveMex.Sync.Client.Exceptions
{
	public abstract class SyncException : Exception
	{
		protected SyncException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}
}
