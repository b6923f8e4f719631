/*
 * Resets the terminal with a five-byte command addressed to it.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    public class ResetTerminalCommand : SmartcardCommand
    {
        #region Constructor

        public ResetTerminalCommand()
        {
            Destination = Destination.Terminal;
            Sequence = new byte[]
            {
                0x20, // CLA 
                0x11, // INS
                0x00, // P1
                0x00, // P2
                0x00, // Lc
            };

            // Replaces the base list, so 0x9001 is no longer accepted while 0x9500 is.
            ExpectedAnswers = new ushort[] { 0x9000, 0x9500 };
        }

        #endregion
    }
}
