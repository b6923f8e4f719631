/*
 * Sendkey packet with a key blob in EncryptedPublicKey, serialized under the name "aes", plus
 * free-form application data.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveMex.Sync.Client.Data.DataPackets
{
	public class SendKeyDataPacket : DataPacket
	{
		[JsonProperty("aes")]
		public byte[] EncryptedPublicKey { get; set; }

		[JsonProperty("applicationSpecificData")]
		public Dictionary<string, object> ApplicationSpecificData { get; set; }

		public SendKeyDataPacket() : base("sendkey", 2)
		{
		}
	}
}
