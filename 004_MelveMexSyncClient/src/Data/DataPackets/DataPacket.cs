/*
 * JSON envelope shared by every packet, read alone first so a receiver can check the version and
 * choose the concrete type.
 */
using Newtonsoft.Json;

namespace MelveMex.Sync.Client.Data.DataPackets
{
	public class DataPacket
	{
		[JsonProperty("type")]
		public string PacketType { get; set; }

		[JsonProperty("version")]
		public int ProtocolVersion { get; set; }

		public DataPacket()
		{
		}

		public DataPacket(string packetType, int protocolVersion)
		{
			this.PacketType = packetType;
			this.ProtocolVersion = protocolVersion;
		}
	}
}
