using System;
using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>
    /// The base class for all exceptions thrown by health insurance smartcards.
    /// Can also be used as an exception class itself.
    /// Provides read-only properties <see cref="Status" /> and <see cref="RawStatus" />.
    /// </summary>
    public class SmartCardException : Exception
    {
        /// <summary>
        /// Gets the status code of this exception.
        /// </summary>
        public StatusCode Status { get; }
        /// <summary>
        /// Gets the raw status (response) that triggered this exception.
        /// </summary>
        public byte[] RawStatus { get; }

        /// <summary>
        /// Constructs a new <c>SmartCardException</c> based on the message and status code.
        /// </summary>
        /// <param name="message">The exception's message.</param>
        /// <param name="status">The status code associated with this exception.</param>
        public SmartCardException(string message, StatusCode status = StatusCode.Ok, byte[] rawStatus = null) : base(message)
        {
            // When the caller gives neither, Status defaults to Ok and RawStatus to null. Code
            // reading RawStatus must allow for null.
            Status = status;
            RawStatus = rawStatus;
        }

        /// <summary>
        /// Constructs a new <c>SmartCardException</c> based on a message, status code and another exception as inner exception.
        /// </summary>
        /// <param name="message">The exception's message.</param>
        /// <param name="innerException">The inner exception.</param>
        /// <param name="status">The status code associated with this exception.</param>
        public SmartCardException(string message, Exception innerException, StatusCode status = StatusCode.Ok, byte[] rawStatus = null) : base(message, innerException)
        {
            // Same defaults as the other constructor; the base Exception keeps the inner
            // exception.
            Status = status;
            RawStatus = rawStatus;
        }
    }
}
