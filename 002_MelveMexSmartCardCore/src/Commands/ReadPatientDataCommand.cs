namespace MelveMex.SmartCard.Core.Commands
{
    using System.IO;
    using System.Linq;

    // 0x00 0xb0 0x81 reads the patient data. One must parse the patient data as xml in the reponse bytes.
    // Depending on the xml one can read this:
    // http://fhir.de/vsd/docs/spec/index.html
    public class ReadPatientDataCommand : SmartcardCommand
    {
        #region Constructor

        public ReadPatientDataCommand()
        {
            Destination = Destination.Card;
            // Same extended-length read as the other files, with P1 0x81.
            Sequence = new byte[]

            {
                0x00, 
                0xb0, 
                0x81, 
                0x00,  
                0x00, 
                0x00,
                0x00,  
            };
        }
        #endregion

        #region Methods

        /// <summary>
        /// Removes the two leading bytes before the data; input under two bytes throws instead of
        /// giving an empty array.
        /// </summary>
        public override byte[] TrimData(byte[] data)
        {
            if (data.Length < 2)
            {
                throw new InvalidDataException();
            }

            return data.Skip(2).ToArray();
        }

        #endregion
    }
}
