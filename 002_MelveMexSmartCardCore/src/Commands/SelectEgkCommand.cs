/*
 * Selects on the card with an Lc of 0x06 matching its six data bytes; it differs from
 * SelectKvkCommand only in P2 and the last data byte.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    public class SelectEgkCommand : SmartcardCommand
    {
        #region Constructor

        public SelectEgkCommand()
        {
            Destination = Destination.Card;
            Sequence = new byte[]
            {
                0x00, // CLA 
                0xa4, // INS
                0x04, // P1
                0x0c, // P2
                0x06, // Lc
                0xd2, // Data
                0x76, // Data
                0x00, // Data
                0x00, // Data
                0x01, // Data
                0x02, // Data
            };
        }

        #endregion
    }
}
