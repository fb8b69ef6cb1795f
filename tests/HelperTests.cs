/*
 * Checks the Library helper extensions: string encryption and its key, base64 and gzip conversions
 * of text and files, zipping a folder and unzipping it elsewhere, HTML rows built from failed
 * files, model-to-dictionary round trips, the shipment request XML and file comparison. Most round
 * trips feed one helper's output straight into its partner and compare the result with the input.
 * Files are written under Work from TestBase.
 */
using Library.Cryption;
using Library.Helpers;
using Library.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace Library.Tests
{
    public class HelperTests : TestBase
    {
        [Fact]
        public void CryptRoundTripsTextFilesAndGzip()
        {
            string file = Path.Combine(Work, "a.xml"), copy = Path.Combine(Work, "b.xml");
            // The é makes the file non-ASCII, so each round trip below must keep the UTF-8 bytes
            // exactly, not just the characters.
            File.WriteAllText(file, "<UniversalShipment>é</UniversalShipment>");
            // Builds the input DecompressString reads: the four-byte length of the UTF-8 text from
            // BitConverter, in machine byte order, then the gzip stream, all in base64. For "hello
            // gzip" the prefix holds 10.
            static string LengthPrefixed(string value)
            {
                byte[] text = Encoding.UTF8.GetBytes(value);
                using var gzip = new MemoryStream();
                // Disposing the GZipStream before ToArray writes its final block and footer;
                // reading earlier would give a cut-off stream. ToArray still works on the
                // MemoryStream after the gzip stream has closed it.
                using (var stream = new GZipStream(gzip, CompressionMode.Compress))
                    stream.Write(text, 0, text.Length);
                return Convert.ToBase64String(BitConverter.GetBytes(text.Length).Concat(gzip.ToArray()).ToArray());
            }
            // Tens of thousands of characters, so the gzip check covers a large payload as well as
            // a short one.
            string longText = string.Join(",", Enumerable.Range(0, 20000));

            // Encrypt and Decrypt use whatever Crypt.PasswordHash holds at the time; CreateMD5 and
            // DecryptMD5 are held to the same round trip.
            Assert.Equal("secret text", "secret text".Encrypt().Decrypt());
            Assert.Equal("secret text", "secret text".CreateMD5().DecryptMD5());
            // Base64ToString must read the bytes as UTF-8, or é would not come back.
            Assert.Equal("hé", Convert.ToBase64String(Encoding.UTF8.GetBytes("hé")).Base64ToString());
            file.FileToBase64().Base64ToFile(copy);
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(copy));
            // The path overload and the byte-array overload of FileToBase64 must give the same
            // text.
            Assert.Equal(file.FileToBase64(), File.ReadAllBytes(file).FileToBase64());
            // CompressFileToBase64 and Compress both give base64 that Crypt.Decompress turns back
            // into the exact file bytes.
            Assert.Equal(File.ReadAllBytes(file), Crypt.Decompress(Convert.FromBase64String(file.CompressFileToBase64())));
            Assert.Equal(File.ReadAllBytes(file), Crypt.Decompress(Convert.FromBase64String(file.Compress())));
            Assert.Equal("hello gzip", LengthPrefixed("hello gzip").DecompressString());
            Assert.Equal(longText, LengthPrefixed(longText).DecompressString());
            // A path with no file gives an empty string instead of an exception.
            Assert.Equal(string.Empty, Path.Combine(Work, "missing").FileToBase64());
        }

        [Fact]
        public void DecryptWithAnotherKeyDoesNotGiveTheTextBack()
        {
            string encrypted = "secret text".Encrypt();
            string key = Crypt.PasswordHash;
            // Crypt.PasswordHash is static state shared by every test, so the finally puts the old
            // key back even when the assertion fails; otherwise later Encrypt and Decrypt checks
            // would run under the wrong key.
            try
            {
                Crypt.PasswordHash = "another key";
                Assert.NotEqual("secret text", encrypted.Decrypt());
            }
            finally
            {
                Crypt.PasswordHash = key;
            }
            // A 32-byte key holding 1 to 32 and a 16-byte IV for the AES helpers of
            // ZipCompression.
            byte[] aesKey = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray(), iv = new byte[16];
            byte[] cipher = ZipCompression.EncryptString("zip text", aesKey, iv);
            Assert.Equal("zip text", ZipCompression.DecryptString(cipher, aesKey, iv));
            // The reversed key must not decrypt; ThrowsAny also accepts exceptions derived from
            // CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => ZipCompression.DecryptString(cipher, aesKey.Reverse().ToArray(), iv));
        }

        [Fact]
        public void ZipCompressionRoundTripsAFolderAndSkipsEntriesOutsideTheTarget()
        {
            string source = Path.Combine(Work, "source"), target = Path.Combine(Work, "target"), zip = Path.Combine(Work, "a.zip");
            // The nested folder and the empty one check that depth and empty directories survive
            // the round trip.
            Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
            Directory.CreateDirectory(Path.Combine(source, "empty"));
            File.WriteAllText(Path.Combine(source, "top.txt"), "top");
            File.WriteAllText(Path.Combine(source, "sub", "deeper", "deep.txt"), "deep");

            ZipCompression.CompressDirectory(source, zip);
            // The finished archive is reopened for update and given an entry named ../evil.txt,
            // whose path leads one level above whatever folder it is extracted into.
            using (ZipArchive archive = ZipFile.Open(zip, ZipArchiveMode.Update))
                using (var writer = new StreamWriter(archive.CreateEntry("../evil.txt").Open()))
                    writer.Write("evil");
            ZipCompression.DecompressZipFile(zip, target);

            Assert.Equal("top", File.ReadAllText(Path.Combine(target, "top.txt")));
            Assert.Equal("deep", File.ReadAllText(Path.Combine(target, "sub", "deeper", "deep.txt")));
            Assert.True(Directory.Exists(Path.Combine(target, "empty")));
            // target sits directly in Work, so that entry would have landed at Work/evil.txt; its
            // absence shows it was skipped while the other entries were still written.
            Assert.False(File.Exists(Path.Combine(Work, "evil.txt")));
            // A nonexistent source folder and a nonexistent zip each throw rather than produce
            // empty output.
            Assert.Throws<DirectoryNotFoundException>(() => ZipCompression.CompressDirectory(Path.Combine(Work, "missing"), Path.Combine(Work, "b.zip")));
            Assert.Throws<FileNotFoundException>(() => ZipCompression.DecompressZipFile(Path.Combine(Work, "missing.zip"), target));
        }

        [Fact]
        public void GetBodyGivesOneRowOfSevenCellsAFile()
        {
            // Three cases in order: no model, an empty model, and a model with purpose, one send
            // and an error message.
            var files = new List<ErrorFile>
            {
                new ErrorFile { filename = Path.Combine(Work, "one.xml") },
                new ErrorFile { filename = Path.Combine(Work, "two.xml"), model = new RecipientIntegrationModel() },
                new ErrorFile { filename = Path.Combine(Work, "three.xml"), model = new RecipientIntegrationModel { msgpurpose = new tblMessagePurposeConfiguration { Id = 4, RecipientId = "RECIP", IntegrationType = "FTP" }, sends = new List<tblSend> { new tblSend { uri = "ftp.example" } }, errormsg = "refused" } },
            };

            string body = files.getBody(Log);

            // The non-greedy match takes each row's inner HTML. Five rows: a first row, a heading
            // row holding #, then one row per file; every row after the first has seven cells.
            string[] rows = Regex.Matches(body, "<tr>(.*?)</tr>").Select(m => m.Groups[1].Value).ToArray();
            Assert.Equal(5, rows.Length);
            Assert.All(rows.Skip(1), row => Assert.Equal(7, Regex.Matches(row, "<td").Count));
            Assert.Contains(">#</td>", rows[1]);
            // Captures the text of each cell that holds no nested tag, in column order.
            string[] cells(string row) => Regex.Matches(row, ">([^<]*)</td>").Select(m => m.Groups[1].Value).ToArray();
            // No model: number 1, the settings message, an empty third cell, then the file path.
            Assert.Equal(new[] { "1", "Settings not found!", "", Path.Combine(Work, "one.xml") }, cells(rows[2]).Take(4));
            Assert.Equal("message purpose not found", cells(rows[3])[6]);
            // Full model: number 3, the integration type, then the purpose Id and RecipientId
            // joined by ~, here 4~RECIP.
            Assert.Equal(new[] { "3", "FTP", "4~RECIP" }, cells(rows[4]).Take(3));
            // Skip(5) leaves the last two cells: the send's uri and the model's errormsg.
            Assert.Equal(new[] { "ftp.example", "refused" }, cells(rows[4]).Skip(5));
            // An empty list yields an empty string, not an empty table.
            Assert.Equal(string.Empty, new List<ErrorFile>().getBody(Log));
        }

        [Fact]
        public void ModelsComeBackFromTheirDictionaries()
        {
            // The models mix numbers, strings and a null property, so the dictionary round trip
            // must keep types and nulls.
            var send = new tblSend { id = 3, msgpurpose_id = 2, uri = "/out", password = "p", server_id = "S" };
            var purpose = new tblMessagePurposeConfiguration { Id = 2, ProcedureId = 7, RecipientId = "RECIP", IsActive = true, zalveria_user_id = null };

            // The same flag goes to ConvertToDictionary and ConvertToModel; purpose is read back
            // with the default of ConvertToModel.
            var sendBack = send.ConvertToDictionary(true).ConvertToModel<tblSend>(true);
            var purposeBack = purpose.ConvertToDictionary(false).ConvertToModel<tblMessagePurposeConfiguration>();
            var request = new APIUserRequestModel { list_id = new List<string> { "1", "2" }, id = "7" };
            var requestBack = request.ConvertToDictionary(false).ConvertToModel<APIUserRequestModel>();

            // Comparing JSON serializations checks every serialized property in one assertion
            // without relying on Equals.
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(send), Newtonsoft.Json.JsonConvert.SerializeObject(sendBack));
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(purpose), Newtonsoft.Json.JsonConvert.SerializeObject(purposeBack));
            Assert.Equal(Newtonsoft.Json.JsonConvert.SerializeObject(request), Newtonsoft.Json.JsonConvert.SerializeObject(requestBack));
        }

        [Fact]
        public void RequestTextAndFileComparison()
        {
            string a = Path.Combine(Work, "a"), b = Path.Combine(Work, "b"), c = Path.Combine(Work, "c");
            File.WriteAllText(a, "same");
            File.WriteAllText(b, "same");
            File.WriteAllText(c, "diff");

            // The arguments fill, in order, DataTarget Type and Key, Company Code, EnterpriseID
            // and ServerID; the string has no declaration and no whitespace between elements.
            Assert.Equal("<UniversalShipmentRequest><ShipmentRequest><DataContext><DataTargetCollection><DataTarget><Type>ForwardingShipment</Type><Key>S1</Key></DataTarget></DataTargetCollection>"
                + "<Company><Code>C</Code></Company><EnterpriseID>E</EnterpriseID><ServerID>S</ServerID></DataContext></ShipmentRequest></UniversalShipmentRequest>",
                Helper.XMLXUSRequestString("ForwardingShipment", "S1", "C", "E", "S"));
            // Equal content under different names counts as equal, and the FileInfo overload must
            // agree with the path overload.
            Assert.True(Helper.AreFileContentsEqual(a, b));
            Assert.False(Helper.AreFileContentsEqual(a, c));
            Assert.True(Helper.AreFileContentsEqual(new FileInfo(a), new FileInfo(b)));
            Assert.False(Helper.AreFileContentsEqual(new FileInfo(a), new FileInfo(c)));
            // A second path with no file throws instead of giving false.
            Assert.Throws<FileNotFoundException>(() => Helper.AreFileContentsEqual(a, Path.Combine(Work, "missing")));
        }
    }
}
