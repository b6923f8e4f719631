// Stand-in for a terminal's CT-API driver description: the stand-in reader at its port.
using MelveMex.SmartCard.Core.Protocols.Ctapi;

namespace CardTerminal
{
    public class CardReaderDriver : CtapiTerminalDriver
    {
        public CardReaderDriver(CtapiTerminalType terminalType, CardReader reader)
            : base(terminalType, "cardreader", null, new[] { reader.Port })
        {
        }
    }
}
