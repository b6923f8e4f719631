/*
 * Body posted to "Model/GetModels"; LastSyncTime maps Guid keys to string values, next to user,
 * device and customer ids.
 */
using System;
using System.Collections.Generic;

namespace SyncServer.Contracts.Dtos
{
    public class GetModelsRequest
    {
        public Guid UserId { get; set; }
        public Guid DeviceId { get; set; }
        public Guid CustomerId { get; set; }
        public Dictionary<Guid, string> LastSyncTime { get; set; }
    }
}
