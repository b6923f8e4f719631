using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that the card recognized a HTSI error.</summary>
    public class HtsiErrorException : SmartCardException
    {
        /// <summary>Constructs a new <c>HtsiErrorException</c> with a custom status code and message.</summary>
        public HtsiErrorException(string message = "Ein HTSI-Fehler ist aufgetreten.",
            StatusCode status = StatusCode.HtsiError, byte[] rawStatus = null) : base(
            message, status, rawStatus)
        {
        }
    }
}
