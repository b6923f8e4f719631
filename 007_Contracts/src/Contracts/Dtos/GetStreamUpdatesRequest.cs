/*
 * Body posted to "Stream/Get", giving the last synchronized server index as a long.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class GetStreamUpdatesRequest
    {
        public Guid UserId { get; set; }
        public long LastSynchronizedServerIndex { get; set; }
        public Guid DeviceId { get; set; }
    }
}
