/*
 * Entity fields used in syncing: a deletion mark, a sync flag and a server index.
 */
namespace Common.Interfaces
{
    public interface ISyncItemBase : IEntityBase
    {
        bool IsDeleted { get; set; }
        bool ShouldSync { get; set; }
        int ServerIndex { get; set; }
    }
}
