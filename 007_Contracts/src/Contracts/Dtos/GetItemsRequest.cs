/*
 * Body posted to "Item/GetItems", holding a list of ItemFilter values.
 */
using SyncServer.Contracts.Services.Items;
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class GetItemsRequest
    {
        public List<ItemFilter> Filters { get; set; }
    }
}
