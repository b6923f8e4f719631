using SyncServer.Contracts.Models;

namespace SyncServer.Contracts.Interfaces
{
    /// <summary>
    /// Encrypt with a public key and decrypt with the matching private key. One pair from
    /// GenerateRsaKeys serves both calls, and key material is passed as strings.
    /// </summary>
    public interface IRsaEncryptionService
    {
        /// <summary>
        /// Encrypts the given plain <paramref name="data"/> with the <paramref name="publicKey"/> into a cipher text.
        /// </summary>
        /// <param name="data">The plain data.</param>
        /// <param name="publicKey">Public key in which the data should be encrypted.</param>
        /// <returns>The encrypted cipher data.</returns>
        string EncryptRsa(string data, string publicKey);

        /// <summary>
        /// Decrypts the cipher <paramref name="change"/> with the <paramref name="privateKey"/> to plain text.
        /// </summary>
        /// <param name="change">The cipher data.</param>
        /// <param name="privateKey">Private key in which the data should be decrypted.</param>
        /// <returns>The decrypted plain data.</returns>
        string DecryptRsa(string change, string privateKey);


        /// <summary>
        /// Generates a keypair used for encryption.
        /// </summary>
        RsaKeys GenerateRsaKeys();

    }
}
