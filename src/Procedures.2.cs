/*
 * Delivers one outbound XML file to a recipient by HTTP JSON post, FTP, SFTP, email, local folder
 * copy or a raw XML post. A RecipientIntegrationModel drives each delivery: msgpurpose identifies
 * the configuration and sends holds endpoints and credentials. Each route has a string overload
 * that deserializes JSON into that model and delegates to the typed overload. The typed methods
 * log the routing details and perform the transfer. Instead of throwing, they report a (success,
 * message) tuple; most also copy failures into a separate daily error log and force a garbage
 * collection before returning.
 */
using CargoWise.eHub.Adapter;
using CargoWise.eHub.Common;
using FluentFTP;
using Library.Cryption;
using Library.Email;
using Library.FTP;
using Library.Models;
using Newtonsoft.Json;
using Renci.SshNet;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace Library
{
    public static partial class Procedures
    {

        //eadapter to api
        public static ValueTuple<bool, string> eadapter_to_api(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Parses the JSON configuration with Newtonsoft and hands off; all sending logic lives
            // in the typed overload, which the other routes in this class also call directly.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_api(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Posts the file's XML to sends[0].uri as a JSON body with Basic authentication and
        /// returns (true, "") on a 2xx answer. Any exception, including a non-success status,
        /// becomes (false, RecipientId + message + inner message). Only the first send entry is
        /// used, even when more exist.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_api(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            // Starts as success, so only the no-endpoint branch and the catch need to overwrite
            // it.
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_api");
            try
            {
                // An empty sends list skips the HTTP call and returns a configuration warning
                // instead.
                if (recipientModel.sends.Count >= 1)
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    // The parent folder name is split on "_-_" with empty parts dropped. For a
                    // file under "watch/ACME_-_INVOICE" the parts are "watch/ACME" and "INVOICE".
                    // The purpose logged below is the second part, but only when exactly two parts
                    // result; otherwise it is blank.
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                    // The file goes through Extensions.ToXML before sending, so malformed content
                    // throws here and is reported by the catch rather than posted.
                    XmlNode messagepackage = Extensions.ToXML(File.ReadAllText(outboundXmlFile));

                    // The request body is a two-key JSON object. user_id carries
                    // sends[0].company_code and xmlString carries the parsed node's outer XML, so
                    // the re-serialized document is sent rather than the raw file text.
                    Dictionary<string, object> proxyLogin = new Dictionary<string, object>();
                    proxyLogin.Add("user_id", recipientModel.sends[0].company_code);
                    proxyLogin.Add("xmlString", messagepackage.OuterXml);

                    string responseData = string.Empty;
                    string jsonRequest = JsonConvert.SerializeObject(proxyLogin);
                    // A new HttpClient is created and disposed for every call; the using
                    // declarations release client and request when the try block exits.
                    using var client = new HttpClient();
                    using var request = new HttpRequestMessage(HttpMethod.Post, recipientModel.sends[0].uri);
                    // Basic credentials are the ASCII bytes of "username:password" in Base64. For
                    // username "u" and password "p" the header value is "Basic dTpw".
                    request.Headers.Add("Authorization", $"Basic {Convert.ToBase64String(Encoding.ASCII.GetBytes(recipientModel.sends[0].username + ":" + recipientModel.sends[0].password))}");
                    var content = new StringContent(jsonRequest, null, "application/json");
                    request.Content = content;
                    // Blocks synchronously on the async send. ResponseHeadersRead lets the call
                    // return once headers arrive, and the body is read afterwards inside the
                    // using.
                    var response = client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false).GetAwaiter().GetResult();
                    using (response)
                    {
                        // A non-2xx status throws HttpRequestException here, and the catch turns
                        // it into a false result carrying the exception message.
                        response.EnsureSuccessStatusCode();
                        responseData = response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                        retVal = new ValueTuple<bool, string>(true, string.Empty);
                        // The response body is only logged; it plays no part in the returned
                        // tuple.
                        log.Information(responseData ?? "");
                    }
                }
                else
                {
                    // A short-lived file logger writes to GlobalVariables.Errorlogfile. It rolls
                    // daily, caps each file at 1073741824 bytes (1 GiB) and keeps 31 files.
                    // Disposing it at the end of the using flushes the warnings before the method
                    // continues.
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    // The same warning text becomes the returned message, so the caller can
                    // display why nothing was sent.
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }
            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                // Only one level of InnerException is appended to the returned message.
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_api");
            // Forces a full, blocking garbage collection on every call that reaches the end, then
            // returns the result.
            GC.Collect();
            return retVal;
        }

        //eadapter_to_ftp
        public static ValueTuple<bool, string> eadapter_to_ftp(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Same JSON-to-model hand-off as the other string overloads; a JSON null literal
            // produces a null model for the typed overload.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_ftp(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Uploads the file to every entry in sends, one FTP connection each, into the remote path
        /// named by enterprise_id under its local file name. A failed upload returns at once,
        /// skipping later sends and the closing log and collection. A failed connection is recorded
        /// and the loop moves on, so the result is the last connection failure, or success when
        /// none failed.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_ftp(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            log.Information($"PROCEDURE NAME ==============>  eadapter_to_ftp");
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            try
            {
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                // These log lines index sends[0], so an empty sends list throws
                // ArgumentOutOfRangeException here and the method returns false through the catch.
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                foreach (tblSend send in recipientModel.sends)
                {
                    //FTPServer
                    using (FluentFTPClient client = new FluentFTPClient(log, send.uri, send.username, send.password, "FTP", 21))
                    {
                        // A non-empty company_code selects an FTP encryption mode for this route.
                        // When it is null or empty, the parameterless Connect runs with no
                        // explicit mode or port.
                        if (String.IsNullOrEmpty(send.company_code.ToSafeLowerString()))
                        {
                            ValueTuple<bool, string> status = client.Connect();
                            if (status.Item1)
                            {
                                // enterprise_id is the remote path argument and the local file
                                // name is reused as the remote name.
                                ValueTuple<bool, string> result = client.UploadFile(outboundXmlFile, send.enterprise_id, Path.GetFileName(outboundXmlFile));
                                // An upload failure returns from inside the using: the client is
                                // still disposed, but later sends, the end log and GC.Collect are
                                // skipped.
                                if (!result.Item1)
                                    return result;
                            }
                            else
                            {
                                // A connection failure is stored but not returned, so later sends
                                // are still tried; a later success does not clear it.
                                retVal = status;
                            }
                        }
                        else
                        {
                            var mode = FtpEncryptionMode.None;
                            int port = 21;
                            // Enum.Parse is case-sensitive and throws ArgumentException for an
                            // unknown name, which ends the whole method in the catch. A numeric
                            // string such as "7" parses to an undefined value and falls to the
                            // default case, which becomes None.
                            switch ((FtpEncryptionMode)Enum.Parse(typeof(FtpEncryptionMode), send.company_code))
                            {
                                case FtpEncryptionMode.Implicit:
                                    // Only implicit mode takes its port from server_id. For
                                    // example, server_id "990" gives port 990, while an empty
                                    // value or one ToSafeInt reads as 0 keeps 21.
                                    port = !String.IsNullOrEmpty(send.server_id) && send.server_id.ToSafeInt() != 0 ? send.server_id.ToSafeInt() : 21;
                                    mode = FtpEncryptionMode.Implicit;
                                    break;
                                // Auto and Explicit keep port 21 whatever server_id holds.
                                case FtpEncryptionMode.Auto:
                                    mode = FtpEncryptionMode.Auto;
                                    break;
                                case FtpEncryptionMode.Explicit:
                                    mode = FtpEncryptionMode.Explicit;
                                    break;
                                default:
                                case FtpEncryptionMode.None:
                                    mode = FtpEncryptionMode.None;
                                    break;
                            }
                            // The mode and port chosen above are passed explicitly here, unlike
                            // the parameterless Connect in the other branch.
                            ValueTuple<bool, string> status = client.Connect(mode, port);
                            if (status.Item1)
                            {
                                ValueTuple<bool, string> result = client.UploadFile(outboundXmlFile, send.enterprise_id, Path.GetFileName(outboundXmlFile));
                                if (!result.Item1)
                                    return result;
                            }
                            else
                            {
                                retVal = status;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_ftp");
            GC.Collect();
            return retVal;
        }

        //eadapter_to_sftp
        public static ValueTuple<bool, string> eadapter_to_sftp(string outboundXmlFile, Logger log, string recipientModel)
        {
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_sftp(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Opens an SFTP connection to sends[0].uri and uploads the file into the enterprise_id
        /// path, using only the first send entry. Each outcome returns directly instead of through
        /// a shared result. Failures go only to the supplied log, and there is no closing log or
        /// forced collection.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_sftp(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            log.Information($"PROCEDURE NAME ==============>  eadapter_to_sftp");
            try
            {
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                // The logged destination joins uri and enterprise_id directly, with no separator
                // added.
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri + recipientModel.sends[0].enterprise_id}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");

                // server_id supplies the port through ToSafeInt. The constructor gets "FTP" as its
                // type argument, and connecting goes through ConnectSFTP below.
                using (FluentFTPClient client = new FluentFTPClient(log, recipientModel.sends[0].uri, recipientModel.sends[0].username, recipientModel.sends[0].password, "FTP", recipientModel.sends[0].server_id.ToSafeInt()))
                {
                    ValueTuple<bool, string> status = client.ConnectSFTP();

                    if (status.Item1)
                    {
                        // The final true is passed to SUploadFile as given; the file name is
                        // reused remotely.
                        ValueTuple<bool, string> result = client.SUploadFile(outboundXmlFile, recipientModel.sends[0].enterprise_id, fileName, true);
                        // A successful upload is normalized to (true, "") whatever message the
                        // client returned.
                        if (result.Item1)
                            return new ValueTuple<bool, string>(true, string.Empty);
                        else
                            return result;
                    }
                    else
                    {
                        return status;
                    }
                }
            }
            catch (Exception e)
            {
                // Only the exception message is logged here; the stack trace and the error log
                // file are not written.
                log.Error(e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                return new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
        }

        //eadapter_to_email
        public static ValueTuple<bool, string> eadapter_to_email(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates; an email route needs no other fields than those of the
            // shared model.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_email(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Emails the file to each address held in sends[].uri through an SMTP provider configured
        /// from appsettings. The first recorded failure sticks: a send result replaces retVal only
        /// while retVal is still successful. An invalid address forces false even after earlier
        /// failures. An empty sends list is reported as a configuration warning after the loop.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_email(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_email");
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            try
            {
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                // FirstOrDefault with ?. lets these lines print blanks for an empty sends list
                // instead of throwing, so the empty case reaches the check after the loop.
                log.Information($"Type                          : {recipientModel.sends.FirstOrDefault()?.type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends.FirstOrDefault()?.uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends.FirstOrDefault()?.company_code}");
                log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends.FirstOrDefault()?.server_id}");

                foreach (tblSend send in recipientModel.sends)
                {
                    // Each uri must pass the email address validator. A failing entry is skipped
                    // with a configuration warning, and the overall result becomes false.
                    if (Library.Email.EmailAddressValidator.Msdn(send.uri))
                    {
                        // The FileInfo is used only for the file's name in the subject.
                        FileInfo outboundXml = new FileInfo(outboundXmlFile);
                        // SmtpHost and SmtpPort come from GlobalVariables.appsettings, each
                        // falling back when the settings object is null or the lookup yields null.
                        // A missing port resolves to "587" and then, through ToSafeInt, to 587. A
                        // new provider is built for each recipient.
                        IEmailProvider email = new EmailProvider(GlobalVariables.appsettings?["SmtpHost"] ?? "mail.smtp2go.com", (GlobalVariables.appsettings?["SmtpPort"] ?? "587").ToSafeInt(), "integration@mailhost.example", "SMTP_PASSWORD_PLACEHOLDER", log);
                        string subject = "DALRIVIO Integration: " + outboundXml.Name;
                        string content = "Please see the attachment file.";

                        // Passes the recipient address, the sender address, the subject, the file
                        // path, the body text and a final true to Send, which returns its own
                        // (success, message) tuple.
                        ValueTuple<bool, string> sent = email.Send(send.uri, "noreply@mailhost.example", subject, outboundXmlFile, content, true);
                        // Keeps the earliest failure: once retVal is false, later send results are
                        // not written into it.
                        if (retVal.Item1)
                            retVal = sent;
                        if (sent.Item1)
                            log.Information($"Send Email Successful.");
                        else
                            log.Information($"Send Message UnSuccessful");
                    }
                    else
                    {
                        using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                        {
                            error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                            error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                        }
                        log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                        // Unlike a failed send, an invalid address overwrites retVal
                        // unconditionally.
                        retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                }
                // Runs after the loop so that an empty list, which the loop never enters, still
                // yields a false result and a warning.
                if (!recipientModel.sends.Any())
                {
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }
            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                // This catch message has RecipientId, a space and the exception text, but no inner
                // exception message.
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " " + e.Message);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_email");
            GC.Collect();
            return retVal;
        }

        //eadapter_to_folder
        public static ValueTuple<bool, string> eadapter_to_folder(string outboundXmlFile, Logger log, string recipientModel)
        {
            // String overload: deserializes the configuration and delegates to the typed folder
            // copy.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_folder(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Copies the file into the folder named by each send's uri, keeping its file name. It
        /// returns false with the exception text if any copy fails; copies already made for earlier
        /// sends stay in place.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_folder(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_folder");
            // The whole msgpurpose is logged as JSON before the usual field-by-field lines.
            log.Information(JsonConvert.SerializeObject(recipientModel.msgpurpose));
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            try
            {
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");
                foreach (tblSend send in recipientModel.sends)
                {
                    FileInfo outboundXml = new FileInfo(outboundXmlFile);
                    // The folder path passes through isDirectoryExist before being combined.
                    // CopyTo without overwrite throws IOException when the target file already
                    // exists, so delivering the same name twice fails the call.
                    outboundXml.CopyTo(Path.Combine(send.uri.isDirectoryExist(), outboundXml.Name));
                }
            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_folder");
            GC.Collect();
            return retVal;
        }
        
        /// <summary>
        /// The string overload routes to eadapter_to_soap below, not to eadapter_to_soap_v1.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_soap(string outboundXmlFile, Logger log, string recipientModel)
        {
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_soap(outboundXmlFile, log, sender);
        }

        /// <summary>
        /// Posts the raw file text to sends[0].uri through Helper.PostAsyncDataHeader, passing
        /// recipientModel.targeturl as its final argument. It otherwise matches eadapter_to_soap,
        /// including the log labels and the rules for judging failure.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_soap_v1(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_soap");
            try
            {


                if (recipientModel.sends.Any())
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");
                    log.Information($"Username and Password         : {recipientModel.sends[0].username}  ********");

                    // The file is sent exactly as read, with no namespace stripping or re-parsing.
                    var myxml = File.ReadAllText(outboundXmlFile);
                    var messageBody = Helper.PostAsyncDataHeader(myxml, recipientModel.sends[0].uri, recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to SOAP.", "application/xml", recipientModel.targeturl).GetAwaiter().GetResult();
                    log.Information($"RESPONSE:{messageBody}");
                    // Failure is any of: response text containing "bad request" or "internal
                    // server" in any casing, a blank response, or a non-empty second element.
                    // ToLower runs first, so a null response throws and is reported by the catch.
                    if (messageBody.Item1.ToLower().Contains("bad request") || messageBody.Item1.ToLower().Contains("internal server") ||
                        String.IsNullOrWhiteSpace(messageBody.Item1) || !String.IsNullOrEmpty(messageBody.Item2))
                    {
                        // The tuple is interpolated as a whole, so the message shows both elements
                        // in the form "(text, error)".
                        retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful.{messageBody}");
                        log.Information($"Send Message UnSuccessful. {messageBody}");
                    }
                    else
                    {
                        log.Information($"Send Message Successful.");
                    }
                }
                else
                {
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }

            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                // No separator is placed between RecipientId and the exception text, and the inner
                // exception is not included.
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_soap");
            GC.Collect();
            return retVal;
        }

        /// <summary>
        /// Posts the raw file text as application/xml to sends[0].uri with the first send's
        /// username and password through Helper.PostAsyncData, then inspects the response text for
        /// failure markers. An empty sends list returns a configuration warning without posting.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_soap(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_soap");
            try
            {


                if (recipientModel.sends.Any())
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");
                    log.Information($"Username and Password         : {recipientModel.sends[0].username}  ********");

                    var myxml = File.ReadAllText(outboundXmlFile);
                    // The final argument is an empty string here, whereas the v1 route passes
                    // targeturl to a different helper.
                    var messageBody = Helper.PostAsyncData(myxml, recipientModel.sends[0].uri, recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to SOAP.", "application/xml", "").GetAwaiter().GetResult();
                    log.Information($"RESPONSE:{messageBody}");
                    // The same failure test as v1: both error phrases are matched on the lowered
                    // response text, and any helper error in the second element also counts as
                    // failure.
                    if (messageBody.Item1.ToLower().Contains("bad request") || messageBody.Item1.ToLower().Contains("internal server") ||
                        String.IsNullOrWhiteSpace(messageBody.Item1) || !String.IsNullOrEmpty(messageBody.Item2))
                    {
                        retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful.{messageBody}");
                        log.Information($"Send Message UnSuccessful. {messageBody}");
                    }
                    else
                    {
                        log.Information($"Send Message Successful.");
                    }
                }
                else
                {
                    using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                    {
                        error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url. ");
                }

            }
            catch (Exception e)
            {
                using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                {
                    error.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                }
                log.Error(e, recipientModel.msgpurpose.RecipientId + e.Message);
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_soap");
            GC.Collect();
            return retVal;
        }
    }
}
