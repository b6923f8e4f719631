/*
 * Create, update and delete as 1 to 3; the default value 0 has no name.
 */
namespace SyncServer.Contracts
{
    public enum Action
    {
        Create = 1,
        Update = 2,
        Delete = 3
    }
}
