/*
 * Cryptographic primitives: random bytes, RSA key generation, RSA public-key encryption and
 * private-key decryption, and AES encryption and decryption with a caller-supplied key and IV.
 * Most operations have both byte and string overloads.
 */
using MelveMex.Sync.Client.Data;

namespace MelveMex.Sync.Client.Services
{
    public interface ICryptoService
    {
        byte[] GenerateRandom(uint length);

        void GenerateRsaKeys(int keyLength, out RsaKey privateKey, out RsaKey publicKey);

        byte[] RsaPublicEncrypt(byte[] data, RsaKey key);
        byte[] RsaPublicEncrypt(string data, RsaKey key);

        byte[] RsaPrivateDecrypt(byte[] data, RsaKey key);
        string RsaPrivateDecryptToString(byte[] data, RsaKey key);

        byte[] AesEncrypt(byte[] plaintext, byte[] key, byte[] iv);
        byte[] AesEncrypt(string plaintext, byte[] key, byte[] iv);

        byte[] AesDecrypt(byte[] ciphertext, byte[] key, byte[] iv);
        string AesDecryptToString(byte[] ciphertext, byte[] key, byte[] iv);
    }
}
