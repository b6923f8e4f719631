/*
 * Raised when a packet's version field differs from ProtocolVersion; it keeps both numbers, and
 * its message shows the received version before the expected one.
 */
namespace MelveMex.Sync.Client.Exceptions
{
	public class UnexpectedProtocolVersionException : SyncException
	{
		public int ExpectedVersion { get; }
		public int ReceivedVersion { get; }

		public UnexpectedProtocolVersionException(int expectedVersion, int receivedVersion) : base("Falsche Protokollversion: " + receivedVersion + "(Erwartet: " + expectedVersion + ")")
		{
			this.ExpectedVersion = expectedVersion;
			this.ReceivedVersion = receivedVersion;
		}
	}
}
