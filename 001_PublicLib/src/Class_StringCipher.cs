/*
 * Encrypts and decrypts strings as Base64 text, using keys derived from a fixed pass phrase with
 * Rfc2898DeriveBytes (PBKDF2). The long pair draws a fresh random 32-byte salt and IV on every
 * call, uses Rijndael with a 256-bit block in CBC mode with PKCS7 padding, and puts salt and IV in
 * front of the cipher bytes so decryption can recover them. The short pair uses AES with a key and
 * IV both derived from the pass phrase and a fixed salt, so equal inputs give equal outputs. Text
 * made by one pair can only be read by the same pair, and Class_SqlServer reads its stored
 * password through DecryptShort.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace Public_Lib
{
    public class Class_StringCipher
    {
        // This constant is used to determine the keysize of the encryption algorithm in bits.
        // We divide this by 8 within the code below to get the equivalent number of bytes.
        #region Long Version

        private const int Keysize = 256;

        // This constant determines the number of iterations for the password bytes generation function.
        private const int DerivationIterations = 1000;

        /// <summary>
        /// The output layout is bytes 0–31 salt, bytes 32–63 IV, then the cipher bytes, all encoded
        /// as Base64. Example: a 5-byte UTF-8 input pads to one 32-byte block, giving 96 bytes in
        /// total and 128 Base64 characters.
        /// </summary>
        public string EncryptLong(string plainText)
        {
            string passPhrase = "<CIPHER_PASSPHRASE>";

            var saltStringBytes = Generate256BitsOfRandomEntropy();

            var ivStringBytes = Generate256BitsOfRandomEntropy();

            byte[] plainTextBytes = Encoding.UTF8.GetBytes(plainText);

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                // Keysize / 8 = 32 bytes, which gives a 256-bit key; the same count sets the salt
                // and IV lengths.
                var keyBytes = password.GetBytes(Keysize / 8);

                using (var symmetricKey = new RijndaelManaged())
                {
                    // The block size must be 256 bits so that it matches the 32-byte IV; with a
                    // 128-bit block, CreateEncryptor would reject that IV.
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;
                    using (var encryptor = symmetricKey.CreateEncryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                            {
                                cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);

                                cryptoStream.FlushFinalBlock();
                                // Create the final bytes as a concatenation of the random salt bytes, the random iv bytes and the cipher bytes.
                                var cipherTextBytes = (saltStringBytes.Concat(ivStringBytes).ToArray())
                                                                            .Concat(memoryStream.ToArray()).ToArray();

                                memoryStream.Close();
                                cryptoStream.Close();

                                return Convert.ToBase64String(cipherTextBytes);
                            }
                        }
                    }
                }
            }
        }

        public string DecryptLong(string cipherText)
        {
            string passPhrase = "<CIPHER_PASSPHRASE>";

            var cipherTextBytesWithSaltAndIv = Convert.FromBase64String(cipherText);

            // Splits the decoded bytes by position: the first 32 bytes are the salt, the next 32
            // are the IV, and everything from byte 64 onward is cipher text. This mirrors the
            // layout written by EncryptLong.
            var saltStringBytes = cipherTextBytesWithSaltAndIv.Take(Keysize / 8).ToArray();

            var ivStringBytes = cipherTextBytesWithSaltAndIv.Skip(Keysize / 8).Take(Keysize / 8).ToArray();

            var cipherTextBytes = cipherTextBytesWithSaltAndIv.Skip((Keysize / 8) * 2).Take(cipherTextBytesWithSaltAndIv.Length - ((Keysize / 8) * 2)).ToArray();

            using (var password = new Rfc2898DeriveBytes(passPhrase, saltStringBytes, DerivationIterations))
            {
                var keyBytes = password.GetBytes(Keysize / 8);

                using (var symmetricKey = new RijndaelManaged())
                {
                    symmetricKey.BlockSize = Keysize;
                    symmetricKey.Mode = CipherMode.CBC;
                    symmetricKey.Padding = PaddingMode.PKCS7;

                    using (var decryptor = symmetricKey.CreateDecryptor(keyBytes, ivStringBytes))
                    {
                        using (var memoryStream = new MemoryStream(cipherTextBytes))
                        {
                            using (var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                            {
                                // The buffer is sized to the cipher length, which is always enough
                                // because PKCS7 plaintext is shorter than its cipher text; only
                                // the first decryptedByteCount bytes are decoded.
                                var plainTextBytes = new byte[cipherTextBytes.Length];

                                var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);

                                memoryStream.Close();
                                cryptoStream.Close();

                                return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount);
                            }
                        }
                    }
                }
            }
        }

        private byte[] Generate256BitsOfRandomEntropy()
        {
            var randomBytes = new byte[32]; // 32 Bytes will give us 256 bits.
            using (var rngCsp = new RNGCryptoServiceProvider())
            {
                // Fill the array with cryptographically secure random bytes.
                rngCsp.GetBytes(randomBytes);
            }
            return randomBytes;
        }

        #endregion Long Version

        #region Short Version

        /// <summary>
        /// Encrypts the UTF-16 (Encoding.Unicode) bytes of the input, so DecryptShort must decode
        /// with the same encoding. Example: "abc" becomes 6 bytes, pads to one 16-byte AES block,
        /// and comes out as 24 Base64 characters.
        /// </summary>
        public string EncryptShort(string clearText)
        {
            string EncryptionKey = "<CIPHER_PASSPHRASE>";

            byte[] clearBytes = Encoding.Unicode.GetBytes(clearText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, Encoding.ASCII.GetBytes("<SHORT_CIPHER_SALT>"));
                // Both values come from one derive object that keeps its position between calls:
                // the key is the first 32 bytes and the IV the next 16. Swapping or changing these
                // calls changes both values and breaks decryption of existing text.
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(clearBytes, 0, clearBytes.Length);
                        cs.Close();
                    }
                    clearText = Convert.ToBase64String(ms.ToArray());
                }
            }
            return clearText;
        }

        public string DecryptShort(string cipherText)
        {
            // A null input returns an empty string instead of reaching Convert.FromBase64String.
            if (cipherText == null)
            {
                return "";
            }

            string EncryptionKey = "<CIPHER_PASSPHRASE>";
            // Restores '+' characters that arrive as spaces, for example after URL form decoding.
            // Base64 output never contains spaces, so valid input is not changed.
            cipherText = cipherText.Replace(" ", "+");
            byte[] cipherBytes = Convert.FromBase64String(cipherText);
            using (Aes encryptor = Aes.Create())
            {
                Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(EncryptionKey, Encoding.ASCII.GetBytes("<SHORT_CIPHER_SALT>"));
                encryptor.Key = pdb.GetBytes(32);
                encryptor.IV = pdb.GetBytes(16);
                using (MemoryStream ms = new MemoryStream())
                {
                    // The decryptor runs in write mode and the padding is checked when cs closes.
                    // A wrong pass phrase or damaged text usually throws CryptographicException
                    // there, and the exception reaches the caller.
                    using (CryptoStream cs = new CryptoStream(ms, encryptor.CreateDecryptor(), CryptoStreamMode.Write))
                    {
                        cs.Write(cipherBytes, 0, cipherBytes.Length);
                        cs.Close();
                    }
                    cipherText = Encoding.Unicode.GetString(ms.ToArray());
                }
            }
            return cipherText;
        }

        #endregion Short Version
    }
}
