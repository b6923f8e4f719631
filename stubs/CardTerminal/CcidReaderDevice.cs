// Stand-in for a USB CCID connection: the stand-in reader's bulk endpoints, 64 bytes a packet.
using System.Threading.Tasks;
using MelveMex.SmartCard.Core.Protocols.RawCcid;

namespace CardTerminal
{
    public class CcidReaderDevice : AbstractCcidDevice
    {
        private readonly CardReader _reader;

        public CcidReaderDevice(CardReader reader)
        {
            _reader = reader;
        }

        public override Task ConnectAsync() => Task.CompletedTask;

        public override async Task DisconnectAsync()
        {
            if (IsCardConnected)
            {
                await EjectCardAsync();
            }
        }

        protected override Task SendAsync(byte[] data)
        {
            _reader.WriteBulk(data);
            return Task.CompletedTask;
        }

        protected override Task<byte[]> ReceiveAsync() => Task.Run(() => _reader.ReadBulk(64, 100));
    }
}
