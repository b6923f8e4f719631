/*
 * Transfer payload: the data is AES-encrypted, and the AES key and IV, as JSON, are RSA-encrypted
 * into Key; the nonce links reply and confirmation to it.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Data.DataPackets
{
	public class SendDataDataPacket : DataPacket
	{
		public class EncryptedData
		{
			[JsonProperty("key")]
			public byte[] Key { get; set; }

			[JsonProperty("data")]
			public byte[] Data { get; set; }
		}


		[JsonProperty("nonce")]
		public byte[] Nonce { get; set; }

		[JsonProperty("crypted_data")]
		public EncryptedData Data { get; set; }

		public SendDataDataPacket() : base("senddata", 2)
		{
		}
	}
}
