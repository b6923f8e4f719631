/*
 * Contract for copying values from a source object onto a destination.
 */
namespace Common.Interfaces
{
    public interface IMapperService
    {
        TDest Map<TSrc, TDest>(TSrc source, TDest destination);
    }
}
