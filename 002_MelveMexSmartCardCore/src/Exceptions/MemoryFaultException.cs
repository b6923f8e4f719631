using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that the health insurance card has a memory management error.</summary>
    public class MemoryFaultException : SmartCardException
    {
        /// <summary>Constructs a new <c>MemoryFaultException</c> with a custom status code and message.</summary>
        public MemoryFaultException(string message = "Ein Speicherzuweisungsfehler ist in der Chipkarte aufgetreten.", StatusCode status = StatusCode.HtsiMemoryFault, byte[] rawStatus = null) : base(message, status, rawStatus)
        {
        }
    }
}
