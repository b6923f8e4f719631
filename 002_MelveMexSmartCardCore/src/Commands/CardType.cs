/*
 * Kinds of card a terminal reports, as returned by RequestCardAsync.
 */
namespace MelveMex.SmartCard.Core.Commands
{
    public enum CardType
    {
        Kvk,

        Egk
    }
}
