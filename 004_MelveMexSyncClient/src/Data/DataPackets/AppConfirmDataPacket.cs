/*
 * Confirm packet as the app sends it: its nonce, an AES IV and its device identity;
 * PcPairingService reads all five fields to finish pairing and decrypt the app's key.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Data.DataPackets
{
	public class AppConfirmDataPacket : DataPacket
	{
		[JsonProperty("nonce")]
		public byte[] Nonce { get; set; }

		[JsonProperty("iv")]
		public byte[] Iv { get; set; }

		[JsonProperty("uuid")]
		public string DeviceUuid { get; set; }

		[JsonProperty("model")]
		public string DeviceModel { get; set; }

		[JsonProperty("platform")]
		public string DevicePlatform { get; set; }

		public AppConfirmDataPacket() : base("confirm", 2)
		{
		}
	}
}
