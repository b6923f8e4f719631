/*
 * Output of IAesEncryptionService.EncryptAes: the ciphertext plus the key and IV that DecryptAes
 * needs.
 */
namespace SyncServer.Contracts.Models
{
    public class AesEncryptionResult
    {
        public string EncryptedData { get; set; }
        public string Key { get; set; }
        public string IV { get; set; }
    }
}
