/*
 * Body for RightsRestClient.RegisterUserAsync, whose response is returned as raw text.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class RegisterUserRequest
    {
        public Guid Id { get; set; }
        public Guid UserId { get; set; }
        public string LicenceId { get; set; }
        public string IdentityToken { get; set; }
    }
}
