/*
 * Shifts each character of a registration token by digits taken in turn from a numeric key, and
 * rebuilds the surrounding JSON when decrypting.
 */
using System;
using SyncServer.Contracts.Interfaces;

namespace SyncServer.Contracts.Services
{
    public class SimpleEncryptionService : ISimpleEncryptionService
    {
        public string Encrypt(string data, string key)
        {
            // Removes the JSON wrapper text wherever it occurs, which leaves the token and the key
            // joined together.
            string regToken = data.Replace("{\"RegistrationToken\":\"", "").Replace("\",\"Key\":\"", "").Replace("\"}", "");

            System.Text.StringBuilder str = new System.Text.StringBuilder(data.Length);
            int keyLength = key.Length;
            int keyCounter = -1;

            for (int i = 0; i < regToken.Length; i++)
            {
                // Every key character must be a digit or int.Parse throws, and an empty key fails
                // on the modulo by zero. For example, 'a' (97) shifted by the digit 3 becomes 'd'
                // (100).
                int encryptedInt = regToken[i] + int.Parse(key[(++keyCounter) % keyLength].ToString());
                str.Append((char)encryptedInt);
            }
            return str.ToString();
        }
        public string Decrypt(string data, string key)
        {
            System.Text.StringBuilder str = new System.Text.StringBuilder(data.Length);
            int keyLength = key.Length;
            int keyCounter = -1;

            for (int i = 0; i < data.Length; i++)
            {
                int decryptedInt = data[i] - int.Parse(key[(++keyCounter) % keyLength].ToString());
                str.Append((char)decryptedInt);
            }
            string regToken = str.ToString();
            
            // Splits the decrypted text at a fixed position: the first 36 characters become
            // RegistrationToken and the rest becomes Key. Shorter text throws
            // ArgumentOutOfRangeException.
            return "{\"RegistrationToken\":\"" + regToken.Substring(0, 36) + "\",\"Key\":\"" + regToken.Substring(36) + "\"}";
        }
    }
}
