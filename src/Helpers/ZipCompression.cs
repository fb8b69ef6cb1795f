/*
 * Two independent helpers share this class. One encrypts a string to bytes with AES and back,
 * using a caller-supplied key and IV. The other packs a directory tree into a zip archive and
 * extracts an archive into a folder. The encrypt and decrypt pair round-trips only when both calls
 * get the same key and IV. Compression walks the tree recursively with slash-terminated folder
 * entries. Extraction resolves every entry against a normalized base path and skips any entry that
 * lands outside it.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System;
using System.IO;
using Serilog;

namespace Library.Helpers
{
    public class ZipCompression
    {
        /// <summary>
        /// Key must be 16, 24 or 32 bytes and IV 16 bytes, or the setters throw. Aes.Create
        /// defaults to CBC with PKCS7 padding, so output rounds up to the next 16-byte block: 5
        /// bytes of text become 16, and exactly 16 become 32.
        /// </summary>
        public static byte[] EncryptString(string plainText, byte[] key, byte[] iv)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msEncrypt = new MemoryStream())
                {
                    using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                    {
                        // StreamWriter encodes the text as UTF-8 without a byte-order mark.
                        using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                        {
                            swEncrypt.Write(plainText);
                        }
                    }
                    // ToArray runs only after the writer and CryptoStream are disposed, which
                    // flushes the final padded block; reading earlier would miss it.
                    return msEncrypt.ToArray();
                }
            }
        }

        /// <summary>
        /// Needs the same key and IV used by EncryptString. A wrong key usually fails the padding
        /// check and throws CryptographicException.
        /// </summary>
        public static string DecryptString(byte[] cipherText, byte[] key, byte[] iv)
        {
            using (Aes aesAlg = Aes.Create())
            {
                aesAlg.Key = key;
                aesAlg.IV = iv;

                ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                using (MemoryStream msDecrypt = new MemoryStream(cipherText))
                {
                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {
                            // StreamReader decodes as UTF-8 by default, matching the writer.
                            return srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Errors are written to the console and thrown on to the caller.
        /// </summary>
        public static void CompressDirectory(string directoryPath, string zipFilePath)
        {
            try
            {
                // FileMode.Create replaces any existing zip at zipFilePath.
                using (FileStream zipToOpen = new FileStream(zipFilePath, FileMode.Create))
                {
                    using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                    {
                        // The empty prefix keeps top-level files at the archive root.
                        AddFilesToArchive(archive, directoryPath, "");
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Adds the files first, then an explicit entry for each subfolder followed by its
        /// contents. A folder holding a.txt and sub/b.txt yields "a.txt", "sub/" and "sub/b.txt",
        /// and the explicit folder entry keeps empty subfolders in the archive.
        /// </summary>
        private static void AddFilesToArchive(ZipArchive archive, string sourceDir, string archiveDir)
        {
            foreach (string file in Directory.GetFiles(sourceDir))
            {
                string fullPathInArchive = Path.Combine(archiveDir, Path.GetFileName(file));
                archive.CreateEntryFromFile(file, fullPathInArchive);
            }

            foreach (string subDir in Directory.GetDirectories(sourceDir))
            {
                // The trailing slash marks a directory entry and makes the next Path.Combine join
                // with that slash instead of adding the platform separator.
                string subDirInArchive = Path.Combine(archiveDir, Path.GetFileName(subDir) + "/");
                var zipArchiveEntry = archive.CreateEntry(subDirInArchive); // Creating the directory entry
                AddFilesToArchive(archive, subDir, subDirInArchive);
            }
        }

        /// <summary>
        /// Errors are written to the console and thrown on to the caller.
        /// </summary>
        public static void DecompressZipFile(string zipFilePath, string extractPath)
        {
            try
            {
                // A null or empty extractPath means the current directory.
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(extractPath) ? "." : extractPath);
                // The trailing separator makes the prefix test exact; without it, a base folder
                // named out would also accept paths inside a sibling named output.
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    basePath += Path.DirectorySeparatorChar;
                }

                using (ZipArchive archive = ZipFile.OpenRead(zipFilePath))
                {
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // GetFullPath resolves ".." segments, so an entry named "../x.txt" points
                        // above basePath and fails the check below.
                        string entryPath = Path.GetFullPath(Path.Combine(basePath, entry.FullName));

                        if (!entryPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase))
                        {
                            // Entry resolves outside the extraction folder, skip it
                            continue;
                        }

                        // Name is the part after the last slash, so it is empty exactly when the
                        // entry name ends in "/".
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            // This is a directory entry, create the directory
                            Directory.CreateDirectory(entryPath);
                        }
                        else
                        {
                            // This is a file entry, extract it into its folder, made when missing
                            Directory.CreateDirectory(Path.GetDirectoryName(entryPath));
                            // FileMode.Create overwrites any existing file with the same name.
                            using (Stream entryStream = entry.Open())
                            using (FileStream fileStream = new FileStream(entryPath, FileMode.Create))
                            {
                                entryStream.CopyTo(fileStream);
                            } 
                        } 
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                throw;
            }
        }
    }
}
