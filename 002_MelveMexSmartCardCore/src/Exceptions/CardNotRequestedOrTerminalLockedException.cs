using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that no information was requested or the terminal is locked.</summary>
    public class CardNotRequestedOrTerminalLockedException : SmartCardException
    {
        /// <summary>Constructs a new <c>CardNotRequestedOrTerminalLockedException</c> with a custom status code and message.</summary>
        public CardNotRequestedOrTerminalLockedException(
            string message = "Es wurde kein Datensatz angefordert oder das Kartenterminal ist gesperrt.",
            StatusCode status = StatusCode.IccNotRequested, byte[] rawStatus = null) : base(message, status, rawStatus)
        {
        }
    }
}
