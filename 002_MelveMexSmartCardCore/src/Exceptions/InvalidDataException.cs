using System;
using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that there is false data on the card.</summary>
    public class InvalidDataException : SmartCardException
    {
        /// <summary>Constructs a new <c>InvalidDataException</c> with a custom status code and message.</summary>
        public InvalidDataException(string message = "Die ausgelesenen Kartendaten sind ungültig.",
            StatusCode status = StatusCode.BadData, byte[] rawStatus = null) : base(
            message, status, rawStatus)
        {
        }

        /// <summary>Constructs a new <c>InvalidDataException</c> with a custom message and an inner exception.</summary>
        public InvalidDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
