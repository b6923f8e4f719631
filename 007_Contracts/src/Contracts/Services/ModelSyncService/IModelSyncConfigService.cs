using System.Collections.Generic;

namespace SyncServer.Contracts
{
    public interface IModelSyncConfigService
    {
        IEnumerable<object> GetDefaultServiceModels();
        IEnumerable<object> GetDefaultAppModels();
    }
}
