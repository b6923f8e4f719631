/*
 * CCID message type bytes: three host-to-reader kinds and one reader-to-host kind.
 */
namespace MelveMex.SmartCard.Core.Protocols.RawCcid
{
    public enum CcidMessageType
    {
        PcToReaderIccPowerOn = 0x62,

        PcToReaderIccPowerOff = 0x63,

        PcToReaderXfrBlock = 0x6f,

        ReaderToPcDataBlock = 0x80,
    }
}
