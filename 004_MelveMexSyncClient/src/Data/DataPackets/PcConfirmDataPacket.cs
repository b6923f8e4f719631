/*
 * Confirm packet the PC sends: its own nonce and IV plus a newly generated transfer connection id,
 * under the same "confirm" type.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Data.DataPackets
{
	public class PcConfirmDataPacket : DataPacket
	{
		[JsonProperty("nonce")]
		public byte[] Nonce { get; set; }

		[JsonProperty("iv")]
		public byte[] Iv { get; set; }

		[JsonProperty("transfer_connection_id")]
		public string TransferConnectionId { get; set; }



		public PcConfirmDataPacket() : base("confirm", 2)
		{
		}
	}
}
