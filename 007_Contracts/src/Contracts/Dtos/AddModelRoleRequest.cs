/*
 * Request body that pairs a user with a Role, sent by RightsRestClient.AddModelRoleAsync.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class AddModelRoleRequest
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public Role Role { get; set; }
    }
}
