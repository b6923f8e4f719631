/*
 * Registration token paired with a key, both held as strings.
 */
namespace SyncServer.Contracts.Models
{
    public class CustomerRegistration
    {
        public string RegistrationToken { get; set; }
        public string Key { get; set; }
    }
}
