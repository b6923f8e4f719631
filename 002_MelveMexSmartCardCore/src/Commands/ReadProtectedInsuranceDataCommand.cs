/*
 * Sends a read with P1 0x83 and three zero Le bytes to the card; the response is cut down by the
 * inherited TrimData header span.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    public class ReadProtectedInsuranceDataCommand : InsuranceDataSmartcardCommand
    {
        #region Constructor

        public ReadProtectedInsuranceDataCommand()
        {
            Destination = Destination.Card;
            Sequence = new byte[]
            {
                0x00, // CLA
                0xb0, // INS
                0x83, // P1
                0x00, // P2
                0x00, // Le
                0x00, // Le
                0x00, // Le
            };
        }
        #endregion
    }
}
