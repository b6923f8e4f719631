/*
 * Permissions of a user on a stream: a From time, an optional CanReadTo time, and flags for adding
 * users, removing users and writing.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class Role
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Guid StreamId { get; set; }
        public DateTime From { get; set; }
        public DateTime? CanReadTo { get; set; }
        public bool CanAddUser { get; set; }
        public bool CanRemoveUser { get; set; }
        public bool CanWrite { get; set; }
    }
}
