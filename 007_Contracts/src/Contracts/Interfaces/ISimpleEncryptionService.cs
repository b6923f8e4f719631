/*
 * Declares encryption and decryption of strings, each taking the data and a string key.
 */
namespace SyncServer.Contracts.Interfaces
{
    public interface ISimpleEncryptionService
    {
        string Encrypt(string data, string key);

        string Decrypt(string data, string key);
    }
}
