using System;
using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that we are not allowed to execture the command.</summary>
    public class PermissionException : SmartCardException
    {
        /// <summary>Constructs a new <c>PermissionException</c> with a custom status code and message.</summary>
        public PermissionException(string message = "Es besteht keine Berechtigung für diesen Vorgang.", StatusCode status = StatusCode.HostError, byte[] rawStatus = null) : base(message, status, rawStatus)
        {
        }

        /// <summary>Constructs a new <c>PermissionException</c> with a custom message and exception.</summary>
        public PermissionException(string message, Exception innerException, StatusCode status = StatusCode.HostError, byte[] rawStatus = null) : base(message, innerException, status, rawStatus)
        {
        }
    }
}
