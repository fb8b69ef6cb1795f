/*
 * Extension methods for strings and byte arrays that encrypt and decrypt text, convert between
 * files, bytes and Base64, and gzip or un-gzip data. Encrypt and Decrypt form one pair, using
 * Rijndael in CBC mode with a PBKDF2-derived key. CreateMD5 and DecryptMD5 form another pair,
 * using TripleDES in ECB mode keyed by the MD5 digest of PasswordHash. Both pairs read the shared
 * static key fields, so text only round-trips while those fields hold the same values at both
 * ends. The compression helpers gzip file contents into Base64 text, or expand gzip bytes and
 * length-prefixed gzip Base64 back into data.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Library.Cryption
{
    public static class Crypt
    {
        /// <summary>
        /// Public mutable statics read on every call, so assigning them changes the keys for all
        /// later encryption and decryption.
        /// </summary>
        public static string PasswordHash = "<password-placeholder>";
        public static string SaltKey = "<salt-placeholder>";
        public static string VIKey = "<iv-placeholder>";

        public static string Encrypt(this string plainText)
        {
            // Apostrophes are dropped before encrypting, so "it's" comes back from Decrypt as
            // "its".
            plainText = plainText.Replace("'", "");
            var plainTextBytes = Encoding.UTF8.GetBytes(plainText);
            // Decrypt derives a 32-byte key the same way, so both sides need matching PasswordHash
            // and SaltKey.
            var key = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
            // Zero padding fills the last block, so "abc" (3 bytes) becomes 16 bytes of
            // ciphertext; Decrypt trims these zeros.
            var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.Zeros };
            // The ASCII bytes of VIKey are the IV and must match the 16-byte default block size,
            // or CreateEncryptor throws.
            var encryptor = symmetricKey.CreateEncryptor(key, Encoding.ASCII.GetBytes(VIKey));

            byte[] cipherTextBytes;

            using (var memoryStream = new MemoryStream())
            {
                using (var cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                {
                    cryptoStream.Write(plainTextBytes, 0, plainTextBytes.Length);
                    cryptoStream.FlushFinalBlock();
                    // Read after FlushFinalBlock, because the final padded block is only written
                    // to the MemoryStream at that point.
                    cipherTextBytes = memoryStream.ToArray();
                    cryptoStream.Close();
                }
                memoryStream.Close();
            }
            return Convert.ToBase64String(cipherTextBytes);
        }

        public static string Decrypt(this string encryptedText)
        {  
             try
            {
                var cipherTextBytes = Convert.FromBase64String(encryptedText);
                    var key = new Rfc2898DeriveBytes(PasswordHash, Encoding.ASCII.GetBytes(SaltKey)).GetBytes(32);
                    // With no padding mode, the zero bytes added by Encrypt stay in the output and
                    // are removed by the TrimEnd below.
                    var symmetricKey = new RijndaelManaged() { Mode = CipherMode.CBC, Padding = PaddingMode.None };

                    var decryptor = symmetricKey.CreateDecryptor(key, Encoding.ASCII.GetBytes(VIKey));
                   
                    var memoryStream = new MemoryStream(cipherTextBytes);
                    
                    var cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

                    // Without padding removal, the plaintext is never longer than the ciphertext,
                    // so this buffer is large enough.
                    var plainTextBytes = new byte[cipherTextBytes.Length];
                    var decryptedByteCount = cryptoStream.Read(plainTextBytes, 0, plainTextBytes.Length);
                    memoryStream.Close();
                    cryptoStream.Close();
                    // For "abc": 16 decrypted bytes are trimmed of trailing NULs to "abc", split
                    // on apostrophes, and the first piece is returned. If every piece is empty,
                    // the result is string.Empty.
                    return Encoding.UTF8.GetString(plainTextBytes, 0, decryptedByteCount).TrimEnd("\0".ToCharArray())
                    .Split(new string[] { "'" }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty
                    ;
            }
             catch (Exception ex)
            {
                throw ex;
            }
        }

        public static string CreateMD5(this string input)
        {
            // Step 1, convert input to bytes
            byte[] inputBytes = Encoding.UTF8.GetBytes(input);

            // The 16-byte MD5 digest serves as a two-key TripleDES key, and ECB needs no IV. PKCS7
            // pads a 5-byte input to 8 bytes, which gives 12 Base64 characters.
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                // Step 2, calculate MD5 hash of the passphrase
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(PasswordHash));
                // Step 3, encrypt using triple des
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider
                {
                    Key = hash,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };
                // Wrapping tdes in this using disposes the provider when the method returns.
                using (TripleDESCryptoServiceProvider tripleDes = tdes)
                {
                    ICryptoTransform tdesTransform = tripleDes.CreateEncryptor();

                    byte[] resultBytes = tdesTransform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                    return Convert.ToBase64String(resultBytes, 0, resultBytes.Length);
                }
            }
        }

        /// <summary>
        /// Reverses CreateMD5 when PasswordHash is unchanged; bad Base64 or mismatched padding
        /// throws.
        /// </summary>
        public static string DecryptMD5(this string input)
        {
            // Step 1, convert base64 to encrypted bytes
            byte[] inputBytes = Convert.FromBase64String(input);

            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                // Step 2, calculate MD5 hash of the passphrase
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(PasswordHash));
                // Step 3, decrypt using triple des
                TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider
                {
                    Key = hash,
                    Mode = CipherMode.ECB,
                    Padding = PaddingMode.PKCS7
                };

                using (TripleDESCryptoServiceProvider tripleDes = tdes)
                {
                    ICryptoTransform cTransform = tripleDes.CreateDecryptor();
                    byte[] resultBytes = cTransform.TransformFinalBlock(inputBytes, 0, inputBytes.Length);
                    return Encoding.UTF8.GetString(resultBytes);
                }
            }
        }

        public static string Base64ToString(this string input)
        {
            byte[] data = Convert.FromBase64String(input);

            return Encoding.UTF8.GetString(data);
        }

        public static void Base64ToFile(this string input, string filename)
        {
            // Overwrites any existing file at filename.
            File.WriteAllBytes(filename, Convert.FromBase64String(input));
        }

        public static string FileToBase64(this string file)
        {
            // A missing file yields an empty string, whereas CompressFileToBase64 throws.
            if (!File.Exists(file))
                return string.Empty;

            return Convert.ToBase64String(File.ReadAllBytes(file));
        }
        
        public static string FileToBase64(this byte[] file)
        {
            return Convert.ToBase64String(file);
        }

        public static string CompressFileToBase64(this string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("File not found", fileName);

            using (var file = File.OpenRead(fileName))
            {
                using (var stream = new MemoryStream())
                {
                    // The GZipStream is disposed before ToArray so its final block and footer
                    // reach the stream. ToArray still works on the closed MemoryStream.
                    using (var gzip = new GZipStream(stream, CompressionMode.Compress))
                    {
                        file.CopyTo(gzip);
                    }

                    byte[] compressed = stream.ToArray();
                    return Convert.ToBase64String(compressed);
                }
            }
        }
        
        /// <summary>
        /// Expects Base64 of a 4-byte decompressed length followed by gzip data.
        /// </summary>
        public static string DecompressString(this string compressedText)
        {
            // Read the first 4 bytes to obtain the length to be written into memory stream
            byte[] gZipBuffer = Convert.FromBase64String(compressedText);

            using (MemoryStream memoryStream = new MemoryStream())
            {
                // Read in the machine's byte order; it sets how many decompressed bytes are
                // returned.
                int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                byte[] buffer = new byte[dataLength];

                // Rewinds so decompression starts at the gzip header just written.
                memoryStream.Position = 0;

                using (GZipStream gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                {
                    // Throws EndOfStreamException if the gzip data holds fewer bytes than the
                    // prefix states.
                    gZipStream.ReadExactly(buffer, 0, buffer.Length);
                }

                return System.Text.Encoding.UTF8.GetString(buffer);
            }
        }

        /// <summary>
        /// The argument is a file path whose bytes are gzipped and returned as Base64 without a
        /// length prefix.
        /// </summary>
        public static string Compress(this string text)
        {
            var bytes = File.ReadAllBytes(text);
           
            using (var memoryStream = new MemoryStream())
            {
                using (var gzipStream = new GZipStream(memoryStream, CompressionMode.Compress))
                {
                    gzipStream.Write(bytes, 0, bytes.Length);
                    // Closing flushes the gzip footer before the MemoryStream is copied out.
                    gzipStream.Close();

                    return Convert.ToBase64String(memoryStream.ToArray());
                }
            }
        }

        /// <summary>
        /// Takes raw gzip bytes, such as the decoded Base64 from Compress, and returns the full
        /// decompressed content.
        /// </summary>
        public static byte[] Decompress(byte[] data)
        {
            using (var streamReader = new MemoryStream(data))
            {
                using (var gzipStream = new GZipStream(streamReader, CompressionMode.Decompress))
                {
                    using (var streamCombine = new MemoryStream())
                    {
                        gzipStream.CopyTo(streamCombine);
                        return streamCombine.ToArray();
                    }
                }
            }
        }
    }
}
