using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that a command was aborted.</summary>
    public class CommandCanceledException : SmartCardException
    {
        /// <summary>Constructs a new <c>CommandCanceledException</c> with a custom status code and message.</summary>
        public CommandCanceledException(string message = "Die Operation wurde abgebrochen.", StatusCode status = StatusCode.HostError, byte[] rawStatus = null) : base(
            message, status, rawStatus)
        {
        }
    }
}
