/*
 * Result of PairAsync: the app's public key and the PC's private key for later transfers, the
 * transfer connection id, the app's nonce, the app's device identity and the application data the
 * caller verified. The device fields are settable; everything else is fixed at construction.
 */
using System.Collections.Generic;

namespace MelveMex.Sync.Client.Data
{
	public class PcPairingResult
	{
		public PcPairingResult(RsaKey appPublicKey, RsaKey pcPrivateKey, string transferConnectionId, byte[] nonce, string deviceUuid, string deviceModel, string devicePlatform, IReadOnlyDictionary<string, object> applicationSpecificData)
		{
			AppPublicKey = appPublicKey;
			PcPrivateKey = pcPrivateKey;
			TransferConnectionId = transferConnectionId;
			Nonce = nonce;
			DeviceUuid = deviceUuid;
			DeviceModel = deviceModel;
			DevicePlatform = devicePlatform;
			ApplicationSpecificData = applicationSpecificData;
		}

		public RsaKey AppPublicKey { get; }
		public string TransferConnectionId { get; }
		public RsaKey PcPrivateKey { get; }
		public byte[] Nonce { get; }
		public string DeviceUuid { get; set; }
		public string DeviceModel { get; set; }
		public string DevicePlatform { get; set; }
		public IReadOnlyDictionary<string, object> ApplicationSpecificData { get; }
	}
}
