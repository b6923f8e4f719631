/*
 * Sends a bare four-byte header to the card, with no Lc, data or Le, and leaves the response
 * untouched.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    public class EraseBinaryCommand : SmartcardCommand
    {
        #region Constructor

        public EraseBinaryCommand()
        {
            Destination = Destination.Card;
            Sequence = new byte[]
            {
                0x00, // Cla
                0x0E, // Ins
                0x00, // P1
                0x00, // P2
            };
        }
        #endregion
    }
}
