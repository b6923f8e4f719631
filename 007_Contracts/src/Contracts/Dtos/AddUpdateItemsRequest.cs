/*
 * Items uploaded by ItemRestClient.AddUpdateItemsAsync, tagged with request, user and device ids.
 */
using System;
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class AddUpdateItemsRequest
    {
        public Guid Id { get; set; }

        public Guid UserId { get; set; }

        public Guid DeviceId { get; set; }

        public IList<Item> Items { get; set; }
    }
}
