/*
 * Exercises the FTP, FTPS and SFTP send procedures, and the FluentFTPClient calls behind them,
 * against local servers. Each test reads results back through the servers' directories on disk. A
 * tblSend carries the connection: enterprise_id holds the remote folder, company_code the FTP mode
 * and server_id the port. The client tests chain several operations on one connection. The last
 * test checks that login and folder failures come back as false with the reason.
 */
using Library.FTP;
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace Library.Tests
{
    /// <summary>
    /// Against the FTP servers (ports 21 and FTP_OTHER_PORT) and sshd (SFTP) that tests/run.sh starts on 127.0.0.1; host,
    /// users and folders come from the environment it sets.
    /// </summary>
    public class FtpTests : TestBase
    {
        /// <summary>
        /// Throws when a variable is unset, so a missing environment fails loudly instead of
        /// connecting to nothing.
        /// </summary>
        private static string Env(string name) => Environment.GetEnvironmentVariable(name) ?? throw new InvalidOperationException(name + " is not set: run the tests with bash tests/run.sh");

        /// <summary>
        /// Read once, when the class is first used, so one missing variable fails every test in the
        /// class.
        /// </summary>
        private static readonly string Host = Env("FTP_HOST"), FtpDir = Env("FTP_DIR"), OtherDir = Env("FTP_OTHER_DIR"), SftpDir = Env("SFTP_DIR");

        /// <summary>
        /// A null mode is plain FTP, as the first test shows against a send named None.
        /// </summary>
        private static tblSend Ftp(string folder, string mode = null) => new tblSend { uri = Host, username = Env("FTP_USER"), password = Env("FTP_PASS"), enterprise_id = folder, company_code = mode };

        private static tblSend Sftp(string folder) => new tblSend { uri = Env("SFTP_HOST"), username = Env("SFTP_USER"), password = Env("SFTP_PASS"), enterprise_id = folder, server_id = Env("SFTP_PORT") };

        /// <summary>
        /// Creates the folder inside the FTP root on disk and returns its full local path, so
        /// results can be read without FTP.
        /// </summary>
        private static string FtpFolder(string name, string root = null) => Directory.CreateDirectory(Path.Combine(root ?? FtpDir, name)).FullName;

        /// <summary>A folder in the SFTP user's home that the user may write to.</summary>
        private static string SftpFolder(string name)
        {
            // The GUID suffix keeps folders from different tests and runs apart.
            string path = Path.Combine(SftpDir, name + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            // The folder is created by the test process, so its mode is opened up so that the SFTP
            // account may write into it.
            File.SetUnixFileMode(path, (UnixFileMode)0x1FF);
            return path;
        }

        /// <summary>
        /// Takes an explicit port, because the second FTP server listens on a different one.
        /// </summary>
        private FluentFTPClient Client(tblSend send, int port) => new FluentFTPClient(Log, send.uri, send.username, send.password, "FTP", port);

        [Fact]
        public void EadapterToFtpUploadsToEverySendPlainOrInTheNamedMode()
        {
            string file = Incoming("<UniversalShipment/>");
            string plain = FtpFolder("plain"), none = FtpFolder("none");

            var result = Procedures.eadapter_to_ftp(file, Log, Model(Ftp("/plain"), Ftp("/none", "None")));

            Assert.True(result.Item1, result.Item2);
            Assert.Equal("<UniversalShipment/>", File.ReadAllText(Path.Combine(plain, "file.xml")));
            Assert.Equal("<UniversalShipment/>", File.ReadAllText(Path.Combine(none, "file.xml")));
        }

        [Fact]
        public void EadapterToFtpConnectsImplicitFtpsOnThePortOfServerId()
        {
            // A plain TCP listener on an ephemeral port accepts the connection but never speaks
            // FTPS.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<TcpClient> accepted = listener.AcceptTcpClientAsync();
            // Disposes the accepted socket so that the client is not left waiting on it.
            accepted.ContinueWith(t => t.Result.Dispose(), TaskContinuationOptions.OnlyOnRanToCompletion);
            tblSend send = Ftp("/plain", "Implicit");
            send.server_id = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            try
            {
                var result = Procedures.eadapter_to_ftp(Incoming("<UniversalShipment/>"), Log, Model(send));

                // The handshake cannot succeed, so the send fails.
                Assert.False(result.Item1);
                // The completed accept proves that the client dialled the port taken from
                // server_id.
                Assert.True(accepted.IsCompletedSuccessfully);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void SftpToFtpAndZalveriaUploadIntoTheirFolders()
        {
            string folder = FtpFolder("tozal"), orders = FtpFolder("CW_ORDERS/IN");
            string order = "<UniversalInterchange><Body><UniversalShipment><Shipment><DataContext><DataSourceCollection><DataSource><Type>OrderManagerOrder</Type><Key>O1</Key></DataSource></DataSourceCollection></DataContext></Shipment></UniversalShipment></Body></UniversalInterchange>";
            string file = Incoming(order, "order.xml"), customs = FtpFolder("CW_CUSTOMS/IN");
            string declaration = Incoming(order.Replace("OrderManagerOrder", "CustomsDeclaration"), "declaration.xml");

            var ftp = Procedures.sftp_to_ftp(file, Log, Model(Ftp("/tozal")));
            // No folder is passed: an OrderManagerOrder is routed to CW_ORDERS/IN, and the
            // CustomsDeclaration below to CW_CUSTOMS/IN.
            var zalveria = Procedures.sftp_to_zalveria(file, Log, Model(Ftp(null)));
            var brokerage = Procedures.sftp_to_zalveria(declaration, Log, Model(Ftp(null)));
            // An interchange with no data source cannot be routed and fails.
            var missing = Procedures.sftp_to_zalveria(Incoming("<UniversalInterchange><Body/></UniversalInterchange>"), Log, Model(Ftp(null)));

            Assert.True(ftp.Item1, ftp.Item2);
            Assert.Equal(order, File.ReadAllText(Path.Combine(folder, "order.xml")));
            Assert.True(zalveria.Item1, zalveria.Item2);
            Assert.True(brokerage.Item1, brokerage.Item2);
            Assert.Equal(new[] { "order.xml" }, Directory.GetFiles(orders).Select(Path.GetFileName));
            Assert.Equal(order, File.ReadAllText(Path.Combine(orders, "order.xml")));
            Assert.Equal(new[] { "declaration.xml" }, Directory.GetFiles(customs).Select(Path.GetFileName));
            Assert.False(missing.Item1);
            Assert.Contains("Datasource not found.", missing.Item2);
        }

        [Fact]
        public void EadapterAndFolderToSftpUploadOnThePortOfServerId()
        {
            string file = Incoming("<UniversalShipment/>");
            string first = SftpFolder("eadapter"), second = SftpFolder("folder");

            var eadapter = Procedures.eadapter_to_sftp(file, Log, Model(Sftp(first)));
            var folder = Procedures.folder_to_sftp(file, Log, Model(Sftp(second)));

            Assert.True(eadapter.Item1, eadapter.Item2);
            Assert.True(folder.Item1, folder.Item2);
            Assert.Equal("<UniversalShipment/>", File.ReadAllText(Path.Combine(first, "file.xml")));
            Assert.Equal("<UniversalShipment/>", File.ReadAllText(Path.Combine(second, "file.xml")));
        }

        [Fact]
        public void FtpClientDownloadsMovesListsAndDeletes()
        {
            File.WriteAllText(Path.Combine(FtpFolder("calls/from", OtherDir), "a.txt"), "first");
            FtpFolder("calls/to", OtherDir);
            string local = Directory.CreateDirectory(Path.Combine(Work, "local")).FullName;
            File.WriteAllText(Path.Combine(local, "up.txt"), "up");
            Directory.CreateDirectory(Path.Combine(local, "sub"));
            File.WriteAllText(Path.Combine(local, "sub", "deep.txt"), "deep");
            string back = Path.Combine(Work, "back");

            // All the calls share one connection to the second FTP server.
            using (FluentFTPClient client = Client(Ftp(null), int.Parse(Env("FTP_OTHER_PORT"))))
            {
                Assert.True(client.Connect().status);
                Assert.True(client.DownloadFile(Path.Combine(Work, "a.txt"), "/calls/from", "a.txt").status);
                // The move also renames the file to b.txt.
                Assert.True(client.MoveFile("/calls/from/a.txt", "/calls/to", "b.txt").status);
                // The listing is taken before b.txt is deleted, so it holds one 5-byte file.
                var listing = client.GetFtpFileInfos("/calls/to");
                // Uploads up.txt and the sub folder with deep.txt beneath it.
                Assert.True(client.UploadDirectory(local, "/calls/dir").status);
                Assert.True(client.DownloadDirectory(back, "/calls/dir").status);
                Assert.True(client.DeleteFile("/calls/to/b.txt").status);
                // Deleting the uploaded tree removes its subfolder too.
                Assert.True(client.DeleteDirectory("/calls/dir").status);

                Assert.Equal("first", File.ReadAllText(Path.Combine(Work, "a.txt")));
                Assert.Equal(("b.txt", 5L), (listing.Single().Name, listing.Single().Length));
            }
            Assert.Equal("deep", File.ReadAllText(Path.Combine(back, "sub", "deep.txt")));
            Assert.Equal("up", File.ReadAllText(Path.Combine(back, "up.txt")));
            Assert.False(File.Exists(Path.Combine(OtherDir, "calls/to/b.txt")));
            Assert.False(Directory.Exists(Path.Combine(OtherDir, "calls/dir")));
        }

        [Fact]
        public void SftpClientDownloadsOverALongerFileMovesListsAndDeletes()
        {
            string folder = SftpFolder("calls");
            File.WriteAllText(Path.Combine(folder, "a.txt"), "short");
            string local = Path.Combine(Work, "a.txt");
            // The local file is longer than the remote one, so a download that did not truncate
            // would leave old bytes at the end.
            File.WriteAllText(local, "a much longer old content");

            using (FluentFTPClient client = Client(Sftp(null), int.Parse(Env("SFTP_PORT"))))
            {
                Assert.True(client.ConnectSFTP().status);
                Assert.True(client.SDownloadFile(local, folder + "/a.txt").status);
                // A missing remote file gives false rather than throwing.
                Assert.False(client.SDownloadFile(local, folder + "/missing.txt").status);
                Assert.True(client.SMoveFile(folder + "/a.txt", folder, "b.txt").status);
                var listing = client.GetSFtpFileInfos(folder);
                // Reads one file's size directly instead of through a listing.
                var info = client.GetFtpFileInfo(folder + "/b.txt");
                Assert.True(client.SDeleteFile(folder + "/b.txt").status);

                Assert.Equal("short", File.ReadAllText(local));
                Assert.Equal(("b.txt", 5L), (listing.Single().Name, listing.Single().Length));
                Assert.Equal(5L, info.Length);
            }
            // The move and the delete leave the remote folder empty.
            Assert.Empty(Directory.GetFiles(folder));
        }

        [Fact]
        public void WrongPasswordAndMissingFolderGiveFalseWithTheReason()
        {
            string file = Incoming("<UniversalShipment/>");
            tblSend ftp = Ftp("/plain"), sftp = Sftp(SftpFolder("x"));
            // Both logins get a wrong password.
            ftp.password = sftp.password = "wrong";

            var ftpLogin = Procedures.eadapter_to_ftp(file, Log, Model(ftp));
            var sftpLogin = Procedures.eadapter_to_sftp(file, Log, Model(sftp));
            // The login is correct, but the folder does not exist on the server.
            var ftpFolder = Procedures.sftp_to_ftp(file, Log, Model(Ftp("/missing-folder")));
            var sftpFolder = Procedures.eadapter_to_sftp(file, Log, Model(Sftp(SftpDir + "/missing-folder")));
            var folderToSftp = Procedures.folder_to_sftp(file, Log, Model(Sftp(SftpDir + "/missing-folder")));

            Assert.False(ftpLogin.Item1);
            // The connection failure message names the host.
            Assert.Contains("Unable to connect to the host (127.0.0.1)!", ftpLogin.Item2);
            Assert.False(sftpLogin.Item1);
            Assert.Contains("Unable to connect to the host (127.0.0.1)!", sftpLogin.Item2);
            Assert.False(ftpFolder.Item1);
            // The FTP folder failure names the local file.
            Assert.Contains(file, ftpFolder.Item2);
            Assert.False(sftpFolder.Item1);
            // The SFTP reason comes through as the server's "No such file" text.
            Assert.Contains("No such file", sftpFolder.Item2);
            Assert.False(folderToSftp.Item1);
            Assert.Contains("No such file", folderToSftp.Item2);
        }
    }
}
