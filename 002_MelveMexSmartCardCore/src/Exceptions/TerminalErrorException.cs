using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that the card terminal produced an error.</summary>
    public class TerminalErrorException : SmartCardException
    {
        /// <summary>Constructs a new <c>TerminalErrorException</c> with a custom status code and message.</summary>
        public TerminalErrorException(
            string message = "Ein Fehler ist beim Kartenterminal aufgetreten.",
            StatusCode status = StatusCode.TerminalError, byte[] rawStatus = null) : base(message, status, rawStatus)
        {
        }

        /// <summary>Constructs a new <c>TerminalErrorException</c> with a custom status code.</summary>
        public TerminalErrorException(
            StatusCode status = StatusCode.TerminalError, byte[] rawStatus = null) : base("Ein Fehler ist beim Kartenterminal aufgetreten.", status, rawStatus)
        {
        }

        /// <summary>Constructs a new <c>TerminalErrorException</c>.</summary>
        public TerminalErrorException() : base("Ein Fehler ist beim Kartenterminal aufgetreten.", StatusCode.TerminalError)
        {
        }
    }
}
