/*
 * Body for RightsRestClient.UpdateUserLicenceAsync, pairing a registration token with a licence
 * id.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class UpdateUserLicenceRequest
    {
        public Guid Id { get; set; }
        public string RegistrationToken { get; set; }
        public string LicenceId { get; set; }
    }
}
