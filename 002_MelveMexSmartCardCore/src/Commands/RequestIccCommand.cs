namespace MelveMex.SmartCard.Core.Commands
{
    public class RequestIccCommand : SmartcardCommand
    {
        #region Constructor

        public RequestIccCommand()
        {
            Destination = Destination.Terminal;
            // Terminal command with one data byte, like the eject command but with INS 0x12.
            Sequence = new byte[]
            {
                0x20, // CLA 
                0x12, // INS
                0x01, // P1
                0x00, // P2
                0x01, // Lc
                0x01, // Data 
            };
        }

        #endregion

        #region Methods

        /// <summary>
        /// A bare two byte status word starting with 0x90 gets its second byte prepended as data,
        /// so that the response carries content in front of the status word.
        /// </summary>
        public override byte[] VirtualOutput(byte[] output)
        {
            if (output.Length == 2 && output[0] == 0x90)
            {
                // For example 90 00 becomes 00 90 00, so splitting off the status word leaves one
                // content byte.
                return new byte[] { output[1], output[0], output[1] };
            }

            return output;
        }

        #endregion
    }
}
