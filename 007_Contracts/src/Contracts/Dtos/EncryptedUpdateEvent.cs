/*
 * Update event whose Change is a string, so it serves as an IUpdateEvent<string> for an event
 * store. ServerIndex is a long, matching GetStreamUpdatesRequest.LastSynchronizedServerIndex,
 * while ClientIndex is an int.
 */
using SyncServer.Contracts.Interfaces;
using System;

namespace SyncServer.Contracts.Dtos
{
    public class EncryptedUpdateEvent : IUpdateEvent<string>
    {
        public Guid Id { get; set; }
        public Guid StreamId { get; set; }
        public Guid SessionId { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? SynchronizedAt { get; set; }
        public Guid UserId { get; set; }
        public Guid DeviceId { get; set; }
        public string Change { get; set; }
        public long ServerIndex { get; set; }
        public int ClientIndex { get; set; }
    }
}
