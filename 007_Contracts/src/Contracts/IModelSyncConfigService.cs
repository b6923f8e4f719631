/*
 * Supplies default model instances for the sync service and the app; the default SyncTypes and
 * AppTypes properties map each instance to its runtime type on every access.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SyncServer.Contracts
{
    public interface IModelSyncConfigService
    {
        IEnumerable<object> GetDefaultServiceModels();
        IEnumerable<object> GetDefaultAppModels();
        IEnumerable<Type> SyncTypes => GetDefaultServiceModels().Select(model => model.GetType());
        IEnumerable<Type> AppTypes => GetDefaultAppModels().Select(model => model.GetType());
    }
}
