using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that the driver could not be loaded.</summary>
    public class DriverException : SmartCardException
    {
        /// <summary>Constructs a new <c>DriverException</c> with a custom status code and message.</summary>
        public DriverException(string message = "Der Treiber für das Terminal konnte nicht geladen werden.", StatusCode status = StatusCode.TerminalError, byte[] rawStatus = null) : base(
            message, status, rawStatus)
        {
        }
    }
}
