/*
 * JSON shape of an AES key and IV, each a byte array.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Data
{
	public class AesKey
	{
		[JsonProperty("key")]
		public byte[] Key { get; set; }

		[JsonProperty("iv")]
		public byte[] Iv { get; set; }
	}
}
