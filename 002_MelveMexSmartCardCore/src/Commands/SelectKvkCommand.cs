/*
 * Selects on the card in the same shape as SelectEgkCommand, with P2 0x00 and last data byte 0x01;
 * the response stays untrimmed, and success means 0x9000 or 0x9001.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    using Data;

    public class SelectKvkCommand : SmartcardCommand
    {
        #region Constructor
        public SelectKvkCommand()
        {
            Destination = Destination.Card;
            Sequence = new byte[]
            {
                0x00, // CLA 
                0xa4, // INS
                0x04, // P1
                0x00, // P2
                0x06, // Lc
                0xd2, // Data
                0x76, // Data
                0x00, // Data
                0x00, // Data
                0x01, // Data
                0x01, // Data 
            };
        }

        #endregion
    }
}
