/*
 * RSA key given as modulus and exponent byte arrays, stored as JSON.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Data
{
	public class RsaKey
	{

		[JsonProperty("modulus")]
		public byte[] Modulus { get; set; }

		[JsonProperty("exponent")]
		public byte[] Exponent { get; set; }
	}
}
