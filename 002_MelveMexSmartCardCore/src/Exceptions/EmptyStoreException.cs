using MelveMex.SmartCard.Core.Data;

namespace MelveMex.SmartCard.Core.Exceptions
{
    /// <summary>Thrown to indicate that the terminal's local datastore is empty.</summary>
    public class EmptyStoreException : SmartCardException
    {
        /// <summary>Constructs a new <c>EmptyStoreException</c> with a custom status code and message.</summary>
        public EmptyStoreException(string message = "Der Datenspeicher des Kartenterminals ist leer.", StatusCode status = StatusCode.StoreIsEmpty, byte[] rawStatus = null) : base(
            message, status, rawStatus)
        {
        }
    }
}
