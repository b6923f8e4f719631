namespace MelveMex.SmartCard.Core.Commands
{
    public class ReadInsuranceDataCommand : InsuranceDataSmartcardCommand
    {
        #region Constructor

        /// <summary>
        /// Same layout as the insurant status and protected reads; only P1 0x82 picks which file is
        /// read.
        /// </summary>
        public ReadInsuranceDataCommand()
        {
            Destination = Destination.Card;
            Sequence = new byte[]

                       {
                           0x00, // CLA
                           0xb0, // INS
                           0x82, // P1
                           0x00, // P2
                           0x00, // Le/Lc - The remaining responses size is not known by now (even worse it can change).
                           0x00, // Le -- 0x00 is high so it does imply up to 65536 length.
                           0x00, // Le
                       };
        }
        #endregion
    }
}
