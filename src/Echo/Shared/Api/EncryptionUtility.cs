using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace Echo.Shared.Api
{
    /// <summary>
    /// EncryptString and DecryptString must keep the same key, IV, mode and padding, or decryption
    /// fails.
    /// </summary>
    public static class EncryptionUtility
    {
        private const string ENCRYPTION_KEY = "REPLACE-WITH-24CHAR-KEY!";
        
        public static string EncryptString(string inputData)
        {
            try
            {
                // Any failure, including null input, is caught and returned as null rather than
                // thrown.
                byte[] dataToEncrypt = Encoding.UTF8.GetBytes(inputData);
                
                // Create a new instance of the TripleDESCryptoServiceProvider class
                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider
                {
                    KeySize = 192, // Triple DES uses 192-bit keys
                    Key = Encoding.UTF8.GetBytes(ENCRYPTION_KEY),
                    IV = new byte[8], // A fixed IV, so the same text always encrypts the same way and decrypts back
                    Mode = CipherMode.CBC, // Set the cipher mode to CBC (Cipher Block Chaining)
                    Padding = PaddingMode.PKCS7 // Set the padding mode to PKCS7
                };
                
                // The output is Base64, so DecryptString expects Base64 input.
                ICryptoTransform encryptor = tripleDes.CreateEncryptor();
                
                // Perform the encryption
                byte[] encryptedData = encryptor.TransformFinalBlock(dataToEncrypt, 0, dataToEncrypt.Length);
                
                // Convert the encrypted data to Base64 string for transmission
                return Convert.ToBase64String(encryptedData);
            }
            catch (Exception ex)
            {
                Debug.Log("[EncryptionSystem] Error encrypting string: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Inputs a path (without starting slash and with forward slashes) returns an encrypted path.
        /// Used for generating Video URL's.
        /// </summary>
        public static string EncryptPath(string path)
        {
            //If we us a string of letter the file system will generate directories and we don't want that.
            char[] encryptedChars = EncryptString(path).ToCharArray();
    
            // Base64 can contain '/', which a file system reads as a directory separator. '-' does
            // not occur in Base64, so replaced positions stay recognisable.
            for (int i = 0; i < encryptedChars.Length; i++)
            {
                if (encryptedChars[i] == '/' || encryptedChars[i] == '\\')
                {
                    encryptedChars[i] = '-';
                }
            }

            return new string(encryptedChars);
        }
        
        public static string DecryptString(string inputData)
        {
            try
            {
                // Non-Base64 input, a wrong key or bad padding throws here, and the catch turns
                // that into null.
                byte[] dataToDecrypt = Convert.FromBase64String(inputData);
                
                // Create a new instance of the TripleDESCryptoServiceProvider class
                TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider
                {
                    KeySize = 192, // Triple DES uses 192-bit keys
                    Key = Encoding.UTF8.GetBytes(ENCRYPTION_KEY),
                    IV = new byte[8], // A fixed IV, so the same text always encrypts the same way and decrypts back
                    Mode = CipherMode.CBC, // Set the cipher mode to CBC (Cipher Block Chaining)
                    Padding = PaddingMode.PKCS7 // Set the padding mode to PKCS7
                };
                
                ICryptoTransform decryptor = tripleDes.CreateDecryptor();
                
                // Perform the decryption
                byte[] decryptedData = decryptor.TransformFinalBlock(dataToDecrypt, 0, dataToDecrypt.Length);
                
                // Convert the decrypted data to a string
                return Encoding.UTF8.GetString(decryptedData);
            }
            catch (Exception ex)
            {
                Debug.Log("[EncryptionSystem] Error decrypting string: " + ex.Message);
                return null;
            }
        }
    }
}
