/*
 * Thrown when a packet's nonce differs from the nonce the transfer expects.
 */
using System;

namespace MelveMex.Sync.Client.Exceptions
{
	public class InvalidNonceException : SyncException
	{
		public InvalidNonceException(string message, Exception innerException = null) : base(message, innerException)
		{
		}
	}
}
