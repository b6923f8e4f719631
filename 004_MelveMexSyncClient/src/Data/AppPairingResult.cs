/*
 * Immutable result of pairing from the app side: the PC's public key, the app's private key, the
 * transfer connection id, a nonce and the application data passed along with the keys.
 */
using System.Collections.Generic;

namespace MelveMex.Sync.Client.Data
{
	public class AppPairingResult
	{
		public AppPairingResult(RsaKey pcPublicKey, RsaKey appPrivateKey, string transferConnectionId, byte[] nonce, IReadOnlyDictionary<string, object> applicationSpecificData)
		{
			PcPublicKey = pcPublicKey;
			AppPrivateKey = appPrivateKey;
			TransferConnectionId = transferConnectionId;
			Nonce = nonce;
			ApplicationSpecificData = applicationSpecificData;
		}

		public RsaKey PcPublicKey { get; }
		public string TransferConnectionId { get; }
		public RsaKey AppPrivateKey { get; }
		public byte[] Nonce { get; }
		public IReadOnlyDictionary<string, object> ApplicationSpecificData { get; }
	}
}
