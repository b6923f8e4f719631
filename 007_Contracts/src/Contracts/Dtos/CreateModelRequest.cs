/*
 * Body for RightsRestClient.CreateModelAsync, carrying the model id and creation time with user
 * and device ids.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class CreateModelRequest
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid DeviceId { get; set; }

        public Guid ModelId { get; set; }
        public DateTime CreatedAt { get; set; }
    }
}
