/*
 * Sync error for connection failures, optionally wrapping the underlying exception.
 */
using System;

namespace MelveMex.Sync.Client.Exceptions
{
	public class ConnectionException : SyncException
	{
		public ConnectionException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}
}
