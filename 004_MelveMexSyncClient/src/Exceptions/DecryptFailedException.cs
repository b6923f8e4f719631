/*
 * Sync error carrying only a message, for failed decryption.
 */
namespace MelveMex.Sync.Client.Exceptions
{
	public class DecryptFailedException : SyncException
	{
		public DecryptFailedException(string message) : base(message)
		{
		}
	}
}
