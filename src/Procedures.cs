/*
 * Routes a file to eAdapter and HTTP endpoints using the first send entry of a
 * RecipientIntegrationModel. Two methods hand the file to eAdaptorHelper.SendMessage with the
 * send's uri, company code, server id and credentials; they differ only in where the message
 * purpose comes from. The others post either the extracted UniversalTransaction or
 * UniversalShipment, or the file text, to the send's uri through Helper and judge the response
 * text. Each typed method returns a (success, message) tuple, writes exceptions to the daily error
 * log and forces a garbage collection at the end.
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
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mail;
using System.Xml.Linq;

namespace Library
{
    public static partial class Procedures
    {
        public static ValueTuple<bool, string> ver_one_to_outboundeadapter(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes the configuration and delegates to the typed overload.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return ver_one_to_outboundeadapter(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Sends the file through eAdaptorHelper.SendMessage, using msgpurpose.MessagePurpose as
        /// the purpose rather than the folder name. Success is reported whenever that call returns
        /// without throwing.
        /// </summary>
        public static ValueTuple<bool, string> ver_one_to_outboundeadapter(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  ver_one_to_outboundeadapter");
            try
            {
                // An empty sends list is answered with a configuration warning instead of a send.
                if (recipientModel.sends.Any())
                {
                    string fileName = Path.GetFileName(outboundXmlFile);
                    string messagePurpose = recipientModel.msgpurpose.MessagePurpose;

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {messagePurpose}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");
                    // Each send field passes through ToSafeString before the call; the helper's
                    // own outcome is known only by whether it throws.
                    eAdaptorHelper.SendMessage(
                        outboundXmlFile,
                        recipientModel.sends[0].uri.ToSafeString(),
                        recipientModel.sends[0].company_code.ToSafeString(),
                        recipientModel.sends[0].server_id.ToSafeString(),
                        recipientModel.sends[0].username.ToSafeString(),
                        recipientModel.sends[0].password.ToSafeString(),
                        messagePurpose
                    );
                    log.Information($"Send Message Successful.");
                }
                else
                {
                    // Uses the same daily rolling error log as the other routes, disposed to flush
                    // after the two warnings.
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
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                // Returns RecipientId, the exception message and one level of inner message.
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  ver_one_to_outboundeadapter");
            // A full garbage collection runs on every path of this method, because no branch
            // returns early.
            GC.Collect();
            return retVal;
        }
        //OutboundEadapter ----> OutboundEadapter
        public static ValueTuple<bool, string> eadapter_to_outboundeadapter(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates to the typed overload.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_outboundeadapter(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Identical to ver_one_to_outboundeadapter except for the purpose passed on. It is the
        /// folder-name suffix after "_-_", or an empty string when the folder name does not split
        /// into exactly two parts.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_outboundeadapter(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_outboundeadapter");
            try
            {
                if (recipientModel.sends.Any())
                {
                    //Message Purpose // file name // recipient id
                    string fileName = Path.GetFileName(outboundXmlFile);
                    // For a file under "in/ACME_-_INVOICE" this yields "in/ACME" and "INVOICE", so
                    // "INVOICE" becomes the purpose.
                    string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                    log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                    log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                    log.Information($"Type                          : {recipientModel.sends[0].type}");
                    log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                    log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                    log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                    log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");
                    // Same argument order as the first route; only the last argument is taken from
                    // the folder name.
                    eAdaptorHelper.SendMessage(
                        outboundXmlFile,
                        recipientModel.sends[0].uri.ToSafeString(),
                        recipientModel.sends[0].company_code.ToSafeString(),
                        recipientModel.sends[0].server_id.ToSafeString(),
                        recipientModel.sends[0].username.ToSafeString(),
                        recipientModel.sends[0].password.ToSafeString(),
                        subpath.Count() == 2 ? subpath[1] : ""
                    );
                    log.Information($"Send Message Successful.");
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
                string innerException = e.InnerException != null ? e.InnerException.Message : string.Empty;
                retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + e.Message + " " + innerException);
            }
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_outboundeadapter");
            GC.Collect();
            return retVal;
        }

        public static ValueTuple<bool, string> eadapter_to_inboundeadapter(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates to the typed overload.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_inboundeadapter(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Posts the transaction or shipment element to sends[0].uri as application/xml. There is
        /// no empty-sends check: the log lines index sends[0], so an empty list ends in the catch.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_inboundeadapter(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_inboundeadapter");
            try
            {
                //Message Purpose // file name // recipient id
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         :{recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                :{recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                var myxml = File.ReadAllText(outboundXmlFile);
                // Namespaces are stripped so the unprefixed node paths below can match.
                myxml = Extensions.StringRemoveAllNamespaces(myxml);
                // A case-insensitive "universaltransaction" anywhere in the text selects the
                // transaction path; everything else is treated as a shipment.
                if (myxml.ToLower().Contains("universaltransaction"))
                {
                    var xValue = Extensions.XMLGetNode(myxml, $"/UniversalTransaction");
                    if (myxml.Contains("UniversalInterchange"))
                        xValue = Extensions.XMLGetNode(myxml, "/UniversalInterchange/Body/UniversalTransaction");
                    // Only the inner XML is rewrapped in a bare root element, so attributes on the
                    // source root are not sent.
                    var tValue = Helper.PostAsyncData("<UniversalTransaction>" + xValue.InnerXml + "</UniversalTransaction>", new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data.", "application/xml", ""
                        ).GetAwaiter().GetResult();
                    log.Information($"{tValue}");
                    // The transaction path sets the failure result without writing the success or
                    // failure lines that the shipment path logs.
                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                        retVal = new ValueTuple<bool, string>(false, "Send Message UnSuccessful. " + tValue.Item2);
                }
                else
                {
                    // If neither path finds a UniversalShipment, xValue is null and the InnerXml
                    // access throws into the catch.
                    var xValue = Extensions.XMLGetNode(myxml, $"/UniversalShipment");
                    if (myxml.Contains("UniversalInterchange"))
                        xValue = Extensions.XMLGetNode(myxml, "/UniversalInterchange/Body/UniversalShipment");

                    var tValue = Helper.PostAsyncData("<UniversalShipment>" + xValue.InnerXml + "</UniversalShipment>", new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data.", "application/xml", "").GetAwaiter().GetResult();
                    log.Information(tValue.Item1 ?? "");
                    // A response whose text contains "bad request", is blank, or comes with a
                    // helper error counts as failure. A null response text throws at ToLower and
                    // is reported by the catch.
                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                    {
                        retVal = new ValueTuple<bool, string>(false, "Send Message UnSuccessful. " + tValue.Item2);
                        log.Information($"Send Message UnSuccessful.");
                    }
                    else
                    {
                        log.Information($"Send Message Successful.");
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
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_inboundeadapter");
            GC.Collect();
            return retVal;
        }

        ///eadapter_to_xmleventapi
        public static ValueTuple<bool, string> eadapter_to_xmleventapi_contentTypeApplication(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates to the application/xml variant.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_xmleventapi_contentTypeApplication(outboundXmlFile, log, sender);
        }
        /// <summary>
        /// Posts the file text, after RemoveXmlDefinition, as application/xml to sends[0].uri.
        /// Failures also write the msgpurpose and the response tuple to the error log.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_xmleventapi_contentTypeApplication(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_xmleventapi_contentTypeApplication");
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

                    // Only this variant passes the text through RemoveXmlDefinition; the text/xml
                    // variant sends the file unchanged.
                    var myxml = File.ReadAllText(outboundXmlFile).RemoveXmlDefinition();
                    var tValue = Helper.PostAsyncData(myxml, new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to " + recipientModel.sends[0].uri + ".", "application/xml", "").GetAwaiter().GetResult();

                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                    {
                        using (Logger error = new LoggerConfiguration().WriteTo.File(GlobalVariables.Errorlogfile, rollingInterval: RollingInterval.Day, fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 31, outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}").CreateLogger())
                        {
                            error.Warning(JsonConvert.SerializeObject(recipientModel.msgpurpose));
                            error.Warning($"{recipientModel.msgpurpose.RecipientId} {tValue}");
                        }
                        // The warning puts the helper's error text first and the recipient after
                        // it.
                        log.Warning($"{tValue.Item2} {recipientModel.msgpurpose.RecipientId}");
                        retVal = new ValueTuple<bool, string>(false, $"Send Message UnSuccessful.{tValue}");
                        log.Information($"Send Message UnSuccessful.");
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
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url.");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url.");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url.");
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
            // The end log uses the shorter name eadapter_to_xmleventapi.
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_xmleventapi");
            GC.Collect();
            return retVal;
        }
        public static ValueTuple<bool, string> eadapter_to_xmleventapi_contentTypeText(string outboundXmlFile, Logger log, string recipientModel)
        {
            // Deserializes and delegates to the text/xml variant.
            RecipientIntegrationModel sender = JsonConvert.DeserializeObject<RecipientIntegrationModel>(recipientModel);
            return eadapter_to_xmleventapi_contentTypeText(outboundXmlFile, log, sender);
        }

        /// <summary>
        /// Posts the unmodified file text with content type text/xml. On failure the message
        /// carries only the second response element.
        /// </summary>
        public static ValueTuple<bool, string> eadapter_to_xmleventapi_contentTypeText(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_xmleventapi_contentTypeText");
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

                    var myxml = File.ReadAllText(outboundXmlFile);
                    var tValue = Helper.PostAsyncData(myxml, new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to " + recipientModel.sends[0].uri + ".", "text/xml", "").GetAwaiter().GetResult();
                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                    {
                        retVal = new ValueTuple<bool, string>(false, "Send Message UnSuccessful. " + tValue.Item2);
                        log.Information($"Send Message UnSuccessful.");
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
                        error.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url.");
                    }
                    log.Warning(recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url.");
                    retVal = new ValueTuple<bool, string>(false, recipientModel.msgpurpose.RecipientId + " Please contact the developer to setup the Sending url.");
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
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_xmleventapi_contentTypeText");
            GC.Collect();
            return retVal;
        }

        ///eadapter_to_inboundeadapter
        public static ValueTuple<bool, string> eadapter_to_inboundeadapter2(string outboundXmlFile, Logger log, RecipientIntegrationModel recipientModel)
        {
            ValueTuple<bool, string> retVal = new ValueTuple<bool, string>(true, string.Empty);
            log.Information($"START PROCEDURE NAME ==============>  eadapter_to_inboundeadapter2");
            try
            {
                //Message Purpose // file name // recipient id
                string fileName = Path.GetFileName(outboundXmlFile);
                string[] subpath = Path.GetDirectoryName(outboundXmlFile).Split(new string[] { "_-_" }, StringSplitOptions.RemoveEmptyEntries);

                log.Information($"DB Message Purpose ID         : {recipientModel.msgpurpose.Id}");
                log.Information($"DB RecipientID                : {recipientModel.msgpurpose.RecipientId}");
                log.Information($"Type                          : {recipientModel.sends[0].type}");
                log.Information($"Sending Message               : {fileName} to {recipientModel.sends[0].uri}");
                log.Information($"Message Purpose               : {(subpath.Count() == 2 ? subpath[1] : string.Empty)}");
                log.Information($"Recipient ID (DB CompanyCode) : {recipientModel.sends[0].company_code}");
                log.Information($"Sender ID (DB ServerID)       : {recipientModel.sends[0].server_id}");

                var myxml = File.ReadAllText(outboundXmlFile);
                myxml = Extensions.StringRemoveAllNamespaces(myxml);
                if (myxml.ToLower().Contains("universaltransaction"))
                {
                    var xValue = Extensions.XMLGetNode(myxml, $"/UniversalTransaction");
                    if (myxml.Contains("UniversalInterchange"))
                        xValue = Extensions.XMLGetNode(myxml, "/UniversalInterchange/Body/UniversalTransaction");
                    // Changing this value selects the GET or PUT helper instead; all three take
                    // the same arguments.
                    httpMethod method = httpMethod.POST;
                    var tValue = new ValueTuple<string, string>(string.Empty, string.Empty);
                    switch (method)
                    {
                        case httpMethod.GET:
                            tValue = Helper.GetAsyncData("<UniversalTransaction>" + xValue.InnerXml + "</UniversalTransaction>", new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to LOGIXBOARD.", "application/xml", "").GetAwaiter().GetResult();

                            break;

                        case httpMethod.POST:
                            tValue = Helper.PostAsyncData("<UniversalTransaction>" + xValue.InnerXml + "</UniversalTransaction>", new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to LOGIXBOARD.", "application/xml", "").GetAwaiter().GetResult();

                            break;

                        case httpMethod.PUT:
                            tValue = Helper.PutAsyncData("<UniversalTransaction>" + xValue.InnerXml + "</UniversalTransaction>", new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to LOGIXBOARD.", "application/xml", "").GetAwaiter().GetResult();
                            break;
                    }
                    // Both response elements are logged together before the failure test.
                    log.Information(tValue.Item1 + " " + tValue.Item2);
                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                        retVal = new ValueTuple<bool, string>(false, "Send Message UnSuccessful. " + tValue.Item2);

                }
                else
                {
                    var xValue = Extensions.XMLGetNode(myxml, $"/UniversalShipment");
                    if (myxml.Contains("UniversalInterchange"))
                        xValue = Extensions.XMLGetNode(myxml, "/UniversalInterchange/Body/UniversalShipment");
                    // The shipment is rewrapped in a bare UniversalShipment root, so attributes on
                    // the source root are not sent.
                    var tValue = Helper.PostAsyncData("<UniversalShipment>" + xValue.InnerXml + "</UniversalShipment>", new Uri(recipientModel.sends[0].uri), recipientModel.sends[0].username, recipientModel.sends[0].password, log, "POST: Initiate Posting Data to LOGIXBOARD.", "application/xml", "").GetAwaiter().GetResult();
                    log.Information(tValue.Item1 + " " + tValue.Item2);
                    if (tValue.Item1.ToLower().Contains("bad request") || String.IsNullOrWhiteSpace(tValue.Item1) || !String.IsNullOrEmpty(tValue.Item2))
                        retVal = new ValueTuple<bool, string>(false, "Send Message UnSuccessful. " + tValue.Item2);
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
            // The end log line uses the name without the trailing 2.
            log.Information($"END PROCEDURE NAME ==============>  eadapter_to_inboundeadapter");
            GC.Collect();
            return retVal;
        }
    }
}
