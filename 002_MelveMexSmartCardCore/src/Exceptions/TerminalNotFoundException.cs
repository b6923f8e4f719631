using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that no terminal was found.</summary>
    public class TerminalNotFoundException : SmartCardException
    {
        /// <summary>Constructs a new <c>TerminalNotFoundException</c> with a custom status code and message.</summary>
        public TerminalNotFoundException(
            string message = "Das Terminal konnte nicht gefunden werden.",
            StatusCode status = StatusCode.TerminalNotFound, byte[] rawStatus = null) : base(message, status, rawStatus)
        {
        }
    }
}
