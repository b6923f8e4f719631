/*
 * Body for RightsRestClient.CreateStreamAsync, carrying the stream id with user, session and
 * device ids.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class CreateStreamRequest
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid SessionId { get; set; }
        public Guid DeviceId { get; set; }

        public Guid StreamId { get; set; }
    }
}
