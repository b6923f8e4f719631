/*
 * Result of ItemRestClient.GetItemsAsync, deserialized from the JSON response body.
 */
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class GetItemsResponse
    {
        public IList<Item> Items { get; set; }
    }
}
