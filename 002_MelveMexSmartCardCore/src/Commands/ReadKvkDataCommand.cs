/*
 * Reads from the card with a five-byte command whose last byte is a zero Le, and returns the
 * response untrimmed.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    public class ReadKvkDataCommand : SmartcardCommand
    {
        #region Constructor

        public ReadKvkDataCommand()
        {
            Destination = Destination.Card;
            Sequence = new byte[]
            {
                0x00, // CLA 
                0xb0, // INS
                0x00, // P1
                0x00, // P2
                0x00, // Le/Lc
            };

            // Keeps the base defaults and adds 0x6282, so a reply ending in that word is also
            // counted as success.
            ExpectedAnswers = new ushort[] { 0x9000, 0x9001, 0x6282 };
        }

        #endregion
    }
}
