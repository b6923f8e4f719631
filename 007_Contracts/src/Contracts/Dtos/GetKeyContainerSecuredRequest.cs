/*
 * POST body that RightsRestClient.GetKeyContainerSecured builds, so both tokens travel in the body
 * instead of the URL.
 */
namespace SyncServer.Contracts.Dtos
{
    public class GetKeyContainerSecuredRequest
    {
        public string RegistrationToken { get; set; }
        public string IdentityToken { get; set; }
    }
}
