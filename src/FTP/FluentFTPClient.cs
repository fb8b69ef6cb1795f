/*
 * Wraps one FluentFTP client and one SSH.NET SFTP client behind a single object. The object stores
 * credentials when it is built and connects only when a connect method is called. The unprefixed
 * operations and GetFtpFileInfos use the FTP client set by Connect or Connect(mode). The
 * S-prefixed operations, GetFtpFileInfo and GetSFtpFileInfos use the SFTP client set by
 * ConnectSFTP, so the matching connect has to run first. The connect methods and every file or
 * directory operation catch all exceptions, log them and return a (status, message) pair. The
 * three info methods let exceptions reach the caller instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using FluentFTP;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using Renci.SshNet;
using Serilog;
using Library;

namespace Library.FTP
{
    public class FluentFTPClient : IDisposable
    {
        #region OK
        /// <summary>
        /// Setters are internal, so callers outside the assembly can only read these values; the
        /// three info methods fill them.
        /// </summary>
        public sealed class FtpFileInfo
        {
            public string FullName { get; internal set; }
            public DateTime LastWriteTime { get; internal set; }
            public long Length { get; internal set; }
            public string Name { get; internal set; }
        }

        /// <summary>
        /// Holds what the constructor received. The connect methods read host, Userame, password
        /// and port from it, except Connect(mode), which takes its port from its own argument.
        /// </summary>
        public sealed class FtpCredentials
        {
            public string Uri { get; internal set; }
            public string Userame { get; internal set; }
            public string password { get; internal set; }
            public int port { get; internal set; }

        }
        /// <summary>
        /// Set by the first Dispose call, so any later call, including the finalizer's, returns at
        /// once.
        /// </summary>
        private bool _disposed; 
        public string LogPath
        {
            get { return _logPath; }
        }
        /// <summary>
        /// Supplied by the caller and must not be null, because every operation logs through it,
        /// including inside its catch block.
        /// </summary>
        private Serilog.Core.Logger log = null;
        private string _logPath = null;
        /// <summary>
        /// Null until Connect or Connect(mode) creates it. It stays assigned even when the connect
        /// attempt that created it then fails.
        /// </summary>
        private FtpClient client = null;
        private FtpCredentials FtpCredential = null;
        /// <summary>
        /// Same role for SFTP: ConnectSFTP sets it, and it is kept even if that connection attempt
        /// fails.
        /// </summary>
        private SftpClient Sclient = null;

        /// <summary>
        /// The port is kept for the plain Connect and for SFTP.
        /// </summary>
        public FluentFTPClient(Serilog.Core.Logger _log,string uri, string username, string password, string type = "FTP",int port = 21)
        {
            log = _log;
            // The fixed log folder is passed through Extensions.isDirectoryExist, and the result
            // becomes the folder for LogPath.
            var logfolder = Extensions.isDirectoryExist(Path.Combine("D:\\eAdaptorOutboundService\\Logs\\FTP"));
            // The file name joins type with the UTC date, so type "SFTP" gives "SFTP" followed by
            // the eight yyyyMMdd digits and ".log". Only LogPath exposes this path; the supplied
            // logger is not tied to it here.
            _logPath = Path.Combine(logfolder, type + DateTime.UtcNow.ToString("yyyyMMdd") + ".log");
            // No connection is opened here. The port default of 21 also reaches ConnectSFTP, so
            // SFTP callers need to pass their port explicitly.
            FtpCredential = new FtpCredentials { Uri = uri, Userame = username, password = password,port= port }; 
        }

        /// <summary>
        /// Runs only when Dispose was never called, and then only sets the flag, leaving the
        /// managed clients to their own cleanup.
        /// </summary>
        ~FluentFTPClient()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true); 
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // A second Dispose call returns here and does nothing.
            if (_disposed)
                return;

            // Only the explicit Dispose path touches the clients; during finalization they may
            // already have been collected.
            if (disposing)
            {
                // free other disposable objects
                if (client != null)
                {
                    client.Dispose();
                    // With the fields nulled, later operations hit a null client. Their catch
                    // blocks turn that into a false status, while the info methods throw.
                    client = null;
                }

                if (Sclient != null)
                {
                    Sclient.Dispose();
                    Sclient = null;
                }
            }
            _disposed = true;
        }

        #region SFTP Method

        /// <summary>
        /// Despite the SFTP log lines, this opens a plain FTP connection on the stored port.
        /// </summary>
        public (bool status, string message) Connect()
        {
            // Any exception from building or connecting the client is logged and returned as a
            // false status that names the host.
            try
            {
                // create an FTP client

                log.Information($"Attempt SFtp Connection");
                log.Information($"SFTP Host: {FtpCredential.Uri}");
                log.Information($"Port: {FtpCredential.port}");
                log.Information($"Username: {FtpCredential.Userame}");

                log.Information($"Attempt Ftp Connection");
                client = new FtpClient(FtpCredential.Uri, FtpCredential.Userame, FtpCredential.password, FtpCredential.port);
                // 60000 ms is a 60-second connect timeout. Connect(mode) does not set this and
                // keeps the library default.
                client.Config.ConnectTimeout = 60000;
                client.Connect();
                log.Information($"Ftp Connection Success.");
                return (true, "Ftp Connection Success.");
            }
            catch (Exception ex)
            {
                // Appends the inner exception's message when there is one, otherwise an empty
                // string, so the text reads "outer inner" or "outer " with a trailing space. Every
                // catch block below builds its message the same way.
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                log.Error(ex, ex.Message + " " + inner);
                return (false, "Unable to connect to the host (" + FtpCredential.Uri + ")! " + ex.Message + " " + inner);
            }
        }

        /// <summary>
        /// Implicit FTPS on the default port 21 uses port 990 instead; other ports and modes use
        /// the given port.
        /// </summary>
        public (bool status, string message) Connect(FtpEncryptionMode EncryptionMode, int port = 21)
        {
            try
            {
                // create an FTP client
                port = EncryptionMode == FtpEncryptionMode.Implicit && port == 21 ? 990 : port;
                log.Information($"Attempt Ftp Connection");
                // Uses the possibly adjusted argument; the port stored by the constructor is
                // ignored on this path.
                client = new FtpClient(FtpCredential.Uri, FtpCredential.Userame, FtpCredential.password, port);
                // The encryption mode is set on the configuration before Connect opens the
                // connection.
                client.Config.EncryptionMode = EncryptionMode;
                client.Connect();
                log.Information($"Ftp Connection Success.");
                return (true, "Ftp Connection Success.");
            }
            catch (Exception ex)
            {
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                log.Error(ex, ex.Message + " " + inner);
                return (false, "Unable to connect to the host (" + FtpCredential.Uri + ")! " + ex.Message + " " + inner);
            }
        }

        public (bool status, string message) ConnectSFTP()
        {
            try
            {
                // create an FTP client
                 
                log.Information($"Attempt SFtp Connection");
                log.Information($"SFTP Host: {FtpCredential.Uri}");
                log.Information($"Port: {FtpCredential.port}");
                log.Information($"Username: {FtpCredential.Userame}");


                log.Information($"Attempt SFtp Connection"); 
                // Password authentication with the stored host, port, Userame and password.
                Sclient = new SftpClient(FtpCredential.Uri, FtpCredential.port, FtpCredential.Userame, FtpCredential.password);
                // 32 * 1024 = 32768 bytes per buffer for SFTP transfers.
                Sclient.BufferSize = 32 * 1024;
                Sclient.Connect();
                log.Information($"SFtp Connection Success.");
                return (true, "SFtp Connection Success."); 
            }
            catch (Exception ex)
            {
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                log.Error(ex, ex.Message + " " + inner);
                return (false, "Unable to connect to the host (" + FtpCredential.Uri + ")! " + ex.Message + " " + inner);
            }
        }

        /// <summary>
        /// filename is the local source path. The remote target is the trimmed folder, a slash and
        /// ftpfilename, so " /in " with "a.xml" gives "/in/a.xml".
        /// </summary>
        public (bool status, string message) UploadFile(string filename, string ftpfolder, string ftpfilename)
        {
            try
            {
                log.Information($"Uploading " + filename + " to " + ftpfolder.Trim() + "/" + ftpfilename + ".");
                // Overwrites an existing remote file, does not create a missing remote folder and
                // skips verification. A missing folder therefore surfaces as a caught exception.
                client.UploadFile(filename, ftpfolder.Trim() + "/" + ftpfilename, FtpRemoteExists.Overwrite, false, FtpVerify.None, null);
                log.Information($"File Upload Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, filename + " " + ex.Message + " " + inner);
            }

            return (true, "File Upload Complete.");
        }

        /// <summary>
        /// Unlike UploadFile, the folder is not trimmed. isoverride goes straight to the SFTP
        /// client, so with the default false an existing remote file is not replaced.
        /// </summary>
        public (bool status, string message) SUploadFile(string filename, string ftpfolder, string ftpfilename, bool isoverride = false)
        {
            try
            {
                log.Information($"Uploading " + ftpfilename + " to " + ftpfolder + "/" + ftpfilename + ".");
                // FileMode.Open needs the local file to exist; a missing file becomes a false
                // status through the catch. The using block closes the stream whether the upload
                // returns or throws.
                using (Stream fileUpload = new FileStream(filename, FileMode.Open))
                {
                    // Each value the progress callback receives is written to the log as text.
                    Sclient.UploadFile(fileUpload, ftpfolder + "/" + ftpfilename, isoverride, (ftpLog) => log.Information(ftpLog.ToString()));
                }
                log.Information($"File Upload Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, filename + " " + ex.Message + " " + inner);
            }
            return (true, "File Upload Complete.");
        }
        /// <summary>
        /// Downloads the remote file ftpfolder/ftpfilename to the local path filename.
        /// </summary>
        public (bool status, string message) DownloadFile(string filename, string ftpfolder, string ftpfilename)
        {
            try
            {
                log.Information($"Download " + ftpfilename + " to " + ftpfolder + "/" + ftpfilename + ".");
                // Resume mode keeps an existing local file and continues from its size instead of
                // starting over; no verification is done.
                client.DownloadFile(filename, ftpfolder + "/" + ftpfilename, FtpLocalExists.Resume, FtpVerify.None);
                log.Information($"File Download Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, filename + " " + ex.Message + " " + inner);
            }

            return (true, "File Download Complete.");
        }

        /// <summary>
        /// An existing local file is replaced.
        /// </summary>
        public (bool status, string message) SDownloadFile(string filename, string FTPfilename)
        {
            try
            {
                log.Information($"Download " + FTPfilename + " to " + filename + ".");
                // OpenWrite opens an existing file without truncating it and starts writing at
                // offset 0.
                using (Stream fileStream = System.IO.File.OpenWrite(filename))
                {
                    Sclient.DownloadFile(FTPfilename, fileStream, (ftpLog) => log.Information(ftpLog.ToString()));
                    // Trims the leftover tail of a longer old file. Replacing a 100-byte file with
                    // 60 downloaded bytes leaves Position at 60, and SetLength(60) drops the stale
                    // 40 bytes.
                    fileStream.SetLength(fileStream.Position);
                }
                log.Information($"File Download Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, filename + " " + ex.Message + " " + inner);
            }

            return (true, "File Download Complete.");
        }

        /// <summary>
        /// Moves the file on the FTP server, overwriting any existing file at
        /// destinationfolder/filename.
        /// </summary>
        public (bool status, string message) MoveFile(string sourcefile, string destinationfolder, string filename)
        {
            try
            {
                log.Information($"Move File " + sourcefile + " to " + destinationfolder + "/" + filename + ".");
                client.MoveFile(sourcefile, destinationfolder + "/" + filename, FtpRemoteExists.Overwrite);
                log.Information($"Move File Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, sourcefile + " " + ex.Message + " " + inner);
            }

            return (true, "File Move Complete.");
        }

        public (bool status, string message) SMoveFile(string sourcefile, string destinationfolder, string filename)
        {
            try
            {
                log.Information($"Move File " + sourcefile + " to " + destinationfolder + "/" + filename + ".");
                // The move is done as a rename to the new path, with no overwrite option passed.
                Sclient.RenameFile(sourcefile, destinationfolder + "/" + filename);
                
                log.Information($"Move File Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, sourcefile + " " + ex.Message + " " + inner);
            }

            return (true, "File Move Complete.");
        }

        public (bool status, string message) UploadDirectory(string localFolder, string ftpfolder)
        {
            try
            {
                log.Information($"Upload Directory " + localFolder + " to " + ftpfolder + ".");
                // Update mode adds files without removing extra remote ones, and Skip leaves
                // remote files that already exist untouched.
                client.UploadDirectory(localFolder, ftpfolder, FtpFolderSyncMode.Update, FtpRemoteExists.Skip);
                log.Information($"Upload Directory Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, localFolder + " " + ex.Message + " " + inner);
            }

            return (true, "Directory Upload Complete.");
        }

        public (bool status, string message) DownloadDirectory(string localFolder, string ftpfolder)
        {
            try
            {
                log.Information($"Download Directory " + localFolder + " to " + ftpfolder + ".");
                // Reverse of UploadDirectory: localFolder receives the contents of ftpfolder,
                // local files that already exist are skipped, and nothing is verified.
                client.DownloadDirectory(localFolder, ftpfolder, FtpFolderSyncMode.Update, FtpLocalExists.Skip, FtpVerify.None);
                log.Information($"Download Directory Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, localFolder + " " + ex.Message + " " + inner);
            }

            return (true, "Directory Download Complete.");
        }

        public (bool status, string message) DeleteDirectory(string ftpfolder)
        {
            try
            {
                log.Information($"Delete Directory " + ftpfolder + ".");
                // The remote path is used exactly as given, with no trimming or joining.
                client.DeleteDirectory(ftpfolder);
                log.Information($"Delete Directory Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, ftpfolder + " " + ex.Message + " " + inner);
            }

            return (true, "Directory Delete Complete.");
        }

        public (bool status, string message) DeleteFile(string ftpfile)
        {
            try
            {
                log.Information($"Delete FTP File " + ftpfile + ".");
                client.DeleteFile(ftpfile);
                log.Information($"Delete FTP File Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, ftpfile + " " + ex.Message + " " + inner);
            }

            return (true, "File Delete Complete.");
        }

        public (bool status, string message) SDeleteFile(string ftpfile)
        {
            try
            {
                log.Information($"Delete FTP File " + ftpfile + ".");
                Sclient.DeleteFile(ftpfile);
                log.Information($"Delete FTP File Complete.");
            }
            catch (Exception ex)
            {
                log.Error(ex, ex.Message);
                var inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                return (false, ftpfile + " " + ex.Message + " " + inner);
            }

            return (true, "File Delete Complete.");
        }


        /// <summary>
        /// Lists one FTP folder without recursing and returns files only; directories are printed
        /// and links ignored. Each file also costs three extra server queries, whose answers go
        /// only to the console. With no try block, failures, including a missing connection, reach
        /// the caller.
        /// </summary>
        public List<FtpFileInfo> GetFtpFileInfos(string path = "/")
        {
            var results = new List<FtpFileInfo>();
            FtpListItem[] list = client.GetListing(path);

            // loop through the Items array
            foreach (FtpListItem item in list)
            {
                // if this is a file
                switch (item.Type)
                {
                    case FtpObjectType.Directory:
                        Console.WriteLine("Directory!  " + item.FullName);
                        Console.WriteLine("Modified date:  " + client.GetModifiedTime(item.FullName).ToString());
                        break;
                    case FtpObjectType.File:
                        // LastWriteTime is the RawModified value from the listing, and Length is
                        // the listed size.
                        results.Add(new FtpFileInfo { FullName = item.FullName, LastWriteTime = item.RawModified, Length = item.Size, Name = item.Name });
                        Console.WriteLine("File!  " + item.FullName);
                        Console.WriteLine("File size:  " + client.GetFileSize(item.FullName).ToString());
                        Console.WriteLine("Modified date:  " + client.GetModifiedTime(item.FullName).ToString());
                        Console.WriteLine("Chmod:  " + client.GetChmod(item.FullName).ToString());
                        break;
                    case FtpObjectType.Link:
                        break;
                }

            }
            return results;
        }

        /// <summary>
        /// Reads one file's attributes over SFTP. FullName echoes the argument and Name stays
        /// empty. Exceptions, such as for a missing file, reach the caller.
        /// </summary>
        public FtpFileInfo GetFtpFileInfo(string filename)
        {
            var sftpfile = Sclient.GetAttributes(filename);
            var result = new FtpFileInfo { FullName = filename, LastWriteTime = sftpfile.LastWriteTime, Length = sftpfile.Size, Name = "" };
            return result;
        }

        /// <summary>
        /// SFTP counterpart of GetFtpFileInfos. Every entry not flagged as a directory is returned,
        /// and file details come from the listing itself. Only directories trigger an extra server
        /// query, for console output.
        /// </summary>
        public List<FtpFileInfo> GetSFtpFileInfos(string path = "/")
        {
            var results = new List<FtpFileInfo>();
            var list = Sclient.ListDirectory(path);

            // loop through the Items array
            foreach (Renci.SshNet.Sftp.SftpFile item in list)
            {
                // if this is a file
                if (item.IsDirectory)
                {
                    Console.WriteLine("Directory!  " + item.FullName);
                    Console.WriteLine("Modified date:  " + Sclient.GetLastWriteTime(item.FullName).ToString());
                }
                else
                {
                    results.Add(new FtpFileInfo { FullName = item.FullName, LastWriteTime = item.LastWriteTime, Length = item.Length, Name = item.Name });
                    Console.WriteLine("File!  " + item.FullName);
                    Console.WriteLine("File size:  " + item.Length.ToString());
                    Console.WriteLine("Modified date:  " + item.LastWriteTime.ToString());
                }
            }
            return results;
        }

        #endregion
        #endregion
    }
}
