/*
 * Sends a command to the terminal, not the card: CLA, INS, P1, P2, then an Lc of one and its
 * single data byte, accepting the default success words.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    public class EjectIccCommand : SmartcardCommand
    {
        #region Constructor

        public EjectIccCommand()
        {
            Destination = Destination.Terminal;
            Sequence = new byte[]
            {
                0x20, // CLA 
                0x15, // INS
                0x01, // P1
                0x00, // P2
                0x01, // Lc
                0x01, // Data 
            };
        }

        #endregion
    }
}
