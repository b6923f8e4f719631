/*
 * Contract for AES encryption: EncryptAes returns ciphertext with its key and IV, and DecryptAes
 * takes those three back, giving text or a typed object.
 */
using SyncServer.Contracts.Models;

namespace SyncServer.Contracts.Interfaces
{
    public interface IAesEncryptionService
    {
        AesEncryptionResult EncryptAes(string data);
        AesEncryptionResult EncryptAes(object data, string initializationVector = null);
        string DecryptAes(string encryptedData, string key, string IV);
        TChanges DecryptAes<TChanges>(string encryptedData, string key, string IV) where TChanges : class;
    }
}
