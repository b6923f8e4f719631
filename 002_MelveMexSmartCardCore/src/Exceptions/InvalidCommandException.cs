/*
 * Builds the exception raised for a malformed smart card command: the German message names the
 * faulty command field chosen from the status code, and the raw status is the status code's
 * integer turned into bytes. Both helpers are static because their results are needed as arguments
 * to the base constructor, before any instance exists.
 */
using System;
using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that there is an error in the command.</summary>
    public class InvalidCommandException : SmartCardException
    {
        /// <summary>Constructs a new <c>InvalidCommandException</c> based on the status code.</summary>
        public InvalidCommandException(StatusCode status) : base(MessageFromCode(status), status, RawStatusFromStatus(status))
        {
        }

        /// <summary>
        /// Five status codes map to a named command field. Any other code gives the generic
        /// "unknown part" wording, so passing an unrelated status still yields a message rather
        /// than an error.
        /// </summary>
        private static string MessageFromCode(StatusCode status)
        {
            string errorField;
            switch (status)
            {
                case StatusCode.InvalidCla:
                    errorField = "CLA";
                    break;
                case StatusCode.InvalidIns:
                    errorField = "INS";
                    break;
                case StatusCode.InvalidP1P2:
                    errorField = "P1 und/oder P2";
                    break;
                case StatusCode.InvalidLength:
                    errorField = "Die Längenangabe";
                    break;
                case StatusCode.InvalidLe:
                    errorField = "Le";
                    break;
                default:
                    errorField = "Ein unbekannter Teil des Kommandos";
                    break;
            }

            return $"Das Kommando ist fehlerhaft: {errorField} hat einen ungültigen Wert.";
        }

        private static byte[] RawStatusFromStatus(StatusCode status)
        {
            // Gives four bytes in machine byte order; a value of 0x1234 becomes 34 12 00 00 on a
            // little-endian machine.
            return BitConverter.GetBytes((int)status);
        }
    }
}
