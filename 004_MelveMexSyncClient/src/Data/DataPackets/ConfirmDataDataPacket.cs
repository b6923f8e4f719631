/*
 * Packet that closes a transfer; its nonce must equal the transfer's nonce.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Data.DataPackets
{
	public class ConfirmDataDataPacket : DataPacket
	{
		[JsonProperty("nonce")]
		public byte[] Nonce { get; set; }

		public ConfirmDataDataPacket() : base("confirmdata", 2)
		{
		}
	}
}
