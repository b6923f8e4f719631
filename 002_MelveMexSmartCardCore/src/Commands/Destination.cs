namespace MelveMex.SmartCard.Core.Commands
{
    /// <summary>
    /// The byte value addresses either the inserted card or the terminal itself.
    /// </summary>
    public enum Destination : byte
    {
        /// <summary>
        /// ICC attached to the CT.
        /// </summary>
        Card = 0,

        /// <summary>
        /// Address of CT.
        /// </summary>
        Terminal = 1,
    }
}
