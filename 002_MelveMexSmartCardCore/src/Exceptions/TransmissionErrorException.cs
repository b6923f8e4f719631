using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that an error occured during transmission of data to or from the card terminal.</summary>
    public class TransmissionErrorException : SmartCardException
    {
        /// <summary>Constructs a new <c>TransmissionErrorException</c> with a custom status code and message.</summary>
        public TransmissionErrorException(string message = "Ein Fehler ist bei der Datenübertragung aufgetreten.", StatusCode status = StatusCode.TransmissionError, byte[] rawStatus = null) : base(message, status, rawStatus)
        {
        }
    }
}
