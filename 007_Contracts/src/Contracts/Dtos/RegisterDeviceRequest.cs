/*
 * Body for RightsRestClient.RegisterDeviceAsync, bundling a Device and a PublicKey; the response
 * is read as a Guid.
 */
using System;

namespace SyncServer.Contracts.Dtos
{
    public class RegisterDeviceRequest
    {
        public Guid Id { get; set; }
        public string RegistrationToken { get; set; }
        public Device Device { get; set; }
        public PublicKey PublicKey { get; set; }
    }
}
