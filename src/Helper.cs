/*
 * Sends HTTP requests and turns every outcome into a (response body, error text) tuple. Each
 * public send method forwards to one of four private invokers. Each invoker creates a fresh
 * HttpClient with a 90-second timeout, picks the credential headers, sends the body and catches
 * exceptions, so callers check the second element rather than using a try block. The remaining
 * helpers stand on their own: one builds a shipment request XML string, two compare files byte by
 * byte, getBody and createrow render ErrorFile entries as an HTML email table, and a reflection
 * pair converts objects to dictionaries and dictionaries back into models.
 */
using Library.Models;
using Newtonsoft.Json;
using Serilog;
using Serilog.Core;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Library
{
    public static class Helper
    {
        /// <summary>
        /// This is the only wrapper that forwards soapAction. The Uri invoker adds that header only
        /// when password is blank, so a call that also supplies a password sends Basic or Bearer
        /// auth and no soapAction header.
        /// </summary>
        public static async Task<(string, string)> PostAsyncSoapData(string content, Uri uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", string token = "", string soapAction = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token, soapAction);
        }
        /// <summary>
        /// Goes to the Uri invoker, where a non-2xx status throws inside EnsureSuccessStatusCode
        /// and the response body is not returned. The string-uri overload below does include that
        /// body in its error text.
        /// </summary>
        public static async Task<(string, string)> PostAsyncData(string content, Uri uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token);
        }
        /// <summary>
        /// Takes the same arguments as the Uri version, but the string-uri invoker reports a
        /// non-2xx reply as text that carries the status name and the server's body instead of
        /// throwing.
        /// </summary>
        public static async Task<(string, string)> PostAsyncData(string content, string uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token);
        }

        /// <summary>
        /// Credentials travel in x-username and x-password headers and targeturl in x-target-url,
        /// with no Authorization header; uri is the address actually called.
        /// </summary>
        public static async Task<(string, string)> PostAsyncDataHeader(string content, string uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", string targeturl = "")
        {
            return await AsyncInvokeRequestHeader(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, targeturl);
        }

        /// <summary>
        /// Sends the key/value pairs as a form-encoded body built by FormUrlEncodedContent rather
        /// than as a string.
        /// </summary>
        public static async Task<(string, string)> PostAsyncData(List<KeyValuePair<string, string>> content, string uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Post, token);
        }

        /// <summary>
        /// Sends a PUT through the Uri invoker, with the same auth and error rules as the POST
        /// wrappers.
        /// </summary>
        public static async Task<(string, string)> PutAsyncData(string content, Uri uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Put, token);
        }

        /// <summary>
        /// Sends a GET through the Uri invoker, and content is still wrapped in a StringContent
        /// body. A null content makes that constructor throw, so the call returns an error tuple
        /// instead of sending a request.
        /// </summary>
        public static async Task<(string, string)> GetAsyncData(string content, Uri uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", string token = "")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Get, token);
        }

        /// <summary>
        /// Differs from GetAsyncData only in taking no token. It sends Basic auth when password is
        /// set and no Authorization header otherwise.
        /// </summary>
        public static async Task<(string, string)> getAsyncData(string content, Uri uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml")
        {
            return await AsyncInvokeRequest(content, uri, username, password, log, logsdescription, contentType, HttpMethod.Get);
        }

        /// <summary>
        /// Shared path for the Uri wrappers: it sends content as UTF-8 StringContent with
        /// contentType and returns (body, "") on a 2xx reply. After any exception it returns ("",
        /// message), and that includes the exception EnsureSuccessStatusCode raises for other
        /// status codes. A new HttpClient per call means no headers carry over between requests.
        /// </summary>
        private static async Task<(string, string)> AsyncInvokeRequest(string content, Uri uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", HttpMethod method = null, string token = "", string soapAction = "")
        {
            (string, string) result = (string.Empty, string.Empty);
            try
            {
                using HttpClient _httpclient = new HttpClient();
                // A reply slower than 90 seconds cancels the send; the cancellation exception
                // lands in the general catch and becomes the error text.
                _httpclient.Timeout = new TimeSpan(0, 0, 90);

                // With a password and no token, the header is Basic auth over the ASCII bytes of
                // username:password, so "u" and "p" give "Basic dTpw". A token wins over the
                // password and gives Bearer. Without a password, soapAction wins over token, and
                // with neither no auth header is added.
                if (!string.IsNullOrWhiteSpace(password))
                {
                    if (string.IsNullOrWhiteSpace(token))
                    {
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password))));
                        log.Information("Using BASIC AUTH");
                    }
                    else
                    {
                        log.Information("Using TOKEN BEARER");
                        _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                    }
                }
                else
                {
                    // Reached only when password is blank, so a SOAP call that also carries a
                    // token sends the soapAction header and no Bearer header.
                    if (!string.IsNullOrEmpty(soapAction))
                    {
                        log.Information("soapAction");
                        _httpclient.DefaultRequestHeaders.Add("soapAction", soapAction);
                    }
                    else
                    {
                        if (!string.IsNullOrWhiteSpace(token))
                        {
                            log.Information("Using TOKEN BEARER");
                            _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                        }
                    }
                }

                log.Information(logsdescription);
                // A null uri throws here, inside the try, and comes back as error text in which
                // the uri part is empty.
                log.Information("URI: " + uri.ToString());
                // Every wrapper passes a method; the null default would make this constructor
                // throw ArgumentNullException, which the general catch turns into error text.
                using (var request = new HttpRequestMessage(method, uri.ToString()))
                {
                    using (var stringContent = new StringContent(content, Encoding.UTF8, contentType))
                    {
                        log.Information("CONTENT TYPE      :" + contentType);
                        request.Content = stringContent;
                        // ResponseHeadersRead lets SendAsync return once headers arrive, so the
                        // body is read afterwards while the response is still open inside this
                        // using.
                        using (var response = await _httpclient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        {
                            // A non-2xx status throws HttpRequestException here, so the server's
                            // error body is never read and the caller gets only the exception
                            // message.
                            response.EnsureSuccessStatusCode();
                            result = (await response.Content.ReadAsStringAsync(), string.Empty);
                        }
                        // result is a tuple, so this logs it in the form "(body, )".
                        log.Information(string.Format("URLResponse: {0}", result));
                    }
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                // C# requires this specific catch to come before the general Exception catch. Both
                // return an empty body and the same message shape and differ only in the log
                // prefix.
                log.Error(httpRequestException, string.Format("HttpRequestException Someting wrong with the request. Unable to connect. {0} {1}", uri, httpRequestException.Message));
                result = (string.Empty, string.Format("Someting wrong with the request. Unable to connect. {0} {1}", uri, httpRequestException.Message));
            }
            catch (Exception ex)
            {
                log.Error(ex, string.Format("Exception Someting wrong with the request. Unable to connect. {0} {1}", uri, ex.Message));
                result = (string.Empty, string.Format("Someting wrong with the request. Unable to connect. {0} {1}", uri, ex.Message));
            }
            return result;
        }

        /// <summary>
        /// Sends no Authorization header and puts the credentials and targeturl in custom headers.
        /// Unlike the Uri invoker, it turns a non-2xx reply into an error tuple that holds the
        /// status and body instead of throwing.
        /// </summary>
        private static async Task<(string, string)> AsyncInvokeRequestHeader(string content, string uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", HttpMethod method = null, string targeturl = "")
        {
            (string, string) result = (string.Empty, string.Empty);
            try
            {
                using HttpClient _httpclient = new HttpClient();
                _httpclient.Timeout = new TimeSpan(0, 0, 90);
                _httpclient.DefaultRequestHeaders.Add("x-username", username);
                _httpclient.DefaultRequestHeaders.Add("x-password", password);
                _httpclient.DefaultRequestHeaders.Add("x-target-url", targeturl);



                log.Information(logsdescription);
                log.Information("URI: " + uri);
                log.Information("URI Target: " + targeturl);
                log.Information("URI Target username: " + username);
                // The password itself is not logged: an empty one logs as nothing and any other as
                // eight asterisks. The username is logged in full.
                log.Information("URI Target password: " + (string.IsNullOrEmpty(password) ? string.Empty : "********"));
                using (var request = new HttpRequestMessage(method, uri))
                {
                    using (var stringContent = new StringContent(content, Encoding.UTF8, contentType))
                    {

                        request.Content = stringContent;
                        using (var response = await _httpclient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        {
                            // Example: a 404 reply with body "missing" returns ("", "ResponseCode:
                            // NotFound ResponseMessge:missing"), because StatusCode formats as its
                            // enum name.
                            if (response.IsSuccessStatusCode)
                            {
                                string _responseresult = await response.Content.ReadAsStringAsync();
                                result = (_responseresult, string.Empty);
                                log.Information("URLResponse: " + _responseresult);

                            }
                            else
                            {
                                string errorResponse = await response.Content.ReadAsStringAsync();
                                log.Error($"Error {response.StatusCode}: {errorResponse}");
                                result = (string.Empty, String.Format("ResponseCode: {0} ResponseMessge:{1}", response.StatusCode, errorResponse));

                                log.Information(string.Format("URLResponse: {0}", result));
                            }
                        }

                    }
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                log.Error(httpRequestException, "Someting wrong with the request. Unable to connect. " + uri + " " + httpRequestException.Message);
                result = (string.Empty, "Someting wrong with the request. Unable to connect. " + uri + " " + httpRequestException.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message);
                result = (string.Empty, "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// String-uri counterpart of the Uri invoker, with the same Basic/Bearer rules but no
        /// soapAction. It reads the body of a non-2xx reply and returns it in the error text rather
        /// than throwing.
        /// </summary>
        private static async Task<(string, string)> AsyncInvokeRequest(string content, string uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", HttpMethod method = null, string token = "")
        {
            (string, string) result = (string.Empty, string.Empty);
            try
            {
                using HttpClient _httpclient = new HttpClient();
                _httpclient.Timeout = new TimeSpan(0, 0, 90);

                if (!string.IsNullOrWhiteSpace(password))
                {
                    // Basic auth needs a password and no token; a token always yields Bearer,
                    // whether or not a password is present.
                    if (string.IsNullOrWhiteSpace(token)) _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password))));
                    else _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(token)) _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                log.Information(logsdescription);
                log.Information("URI: " + uri);

                using (var request = new HttpRequestMessage(method, uri))
                {
                    using (var stringContent = new StringContent(content, Encoding.UTF8, contentType))
                    {

                        request.Content = stringContent;
                        using (var response = await _httpclient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                        {
                            // Only this branch returns a body. A 500 reply instead yields ("",
                            // "ResponseCode: InternalServerError ResponseMessge:" followed by the
                            // server's body).
                            if (response.IsSuccessStatusCode)
                            {
                                string _responseresult = await response.Content.ReadAsStringAsync();
                                result = (_responseresult, string.Empty);
                                log.Information("URLResponse: " + _responseresult);

                            }
                            else
                            {
                                string errorResponse = await response.Content.ReadAsStringAsync();
                                log.Error($"Error {response.StatusCode}: {errorResponse}");
                                result = (string.Empty, String.Format("ResponseCode: {0} ResponseMessge:{1}", response.StatusCode, errorResponse));

                                log.Information(string.Format("URLResponse: {0}", result));
                            }
                        }

                    }
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                log.Error(httpRequestException, "Someting wrong with the request. Unable to connect. " + uri + " " + httpRequestException.Message);
                result = (string.Empty, "Someting wrong with the request. Unable to connect. " + uri + " " + httpRequestException.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message);
                result = (string.Empty, "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Form variant: it encodes the pairs with FormUrlEncodedContent and, like the Uri invoker,
        /// lets EnsureSuccessStatusCode turn a non-2xx reply into a caught exception, so the result
        /// holds no body.
        /// </summary>
        private static async Task<(string, string)> AsyncInvokeRequest(List<KeyValuePair<string, string>> content, string uri, string username, string password, Logger log, string logsdescription, string contentType = "application/xml", HttpMethod method = null, string token = "")
        {
            (string, string) result = (string.Empty, string.Empty);
            try
            {
                using HttpClient _httpclient = new HttpClient();
                _httpclient.Timeout = new TimeSpan(0, 0, 90);

                if (!string.IsNullOrWhiteSpace(password))
                {
                    if (string.IsNullOrWhiteSpace(token)) _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Basic {0}", Convert.ToBase64String(Encoding.ASCII.GetBytes(username + ":" + password))));
                    else _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(token)) _httpclient.DefaultRequestHeaders.Add("Authorization", string.Format("Bearer {0}", token));
                }

                log.Information(logsdescription);
                // Only the form's keys are logged, so credential fields stay out of the log.
                log.Information("Content: " + JsonConvert.SerializeObject(content.Select(c => c.Key)));
                log.Information("URI: " + uri);

                using (var request = new HttpRequestMessage(method, uri))
                {
                    // Pairs are joined as key=value with &, and spaces become +, so ("a","1") and
                    // ("b","x y") give "a=1&b=x+y".
                    request.Content = new FormUrlEncodedContent(content);
                    using (var response = await _httpclient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
                    {
                        // A non-2xx status throws here and goes to the HttpRequestException catch,
                        // which returns an empty body.
                        response.EnsureSuccessStatusCode();
                        result = (await response.Content.ReadAsStringAsync(), string.Empty);
                    }
                    log.Information(string.Format("URLResponse: {0}", result));
                }
            }
            catch (HttpRequestException httpRequestException)
            {
                log.Error(httpRequestException, "Someting wrong with the request. Unable to connect. " + uri + " " + httpRequestException.Message);
                result = (string.Empty, "Someting wrong with the request. Unable to connect. " + uri + " " + httpRequestException.Message);
            }
            catch (Exception ex)
            {
                log.Error(ex, "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message);
                result = (string.Empty, "Someting wrong with the request. Unable to connect. " + uri + " " + ex.Message);
            }
            return result;
        }

        /// <summary>
        /// Concatenates the five values verbatim between fixed tags with a single DataTarget, so
        /// type "T" and key "K" produce &lt;Type&gt;T&lt;/Type&gt;&lt;Key&gt;K&lt;/Key&gt;.
        /// </summary>
        public static string XMLXUSRequestString(string datatargettype, string datatargetkey, string companycode, string enterpriseid, string serverid)

        {
            return @"<UniversalShipmentRequest><ShipmentRequest><DataContext><DataTargetCollection><DataTarget><Type>" + datatargettype + "</Type>"
                               + "<Key>" + datatargetkey + "</Key></DataTarget></DataTargetCollection><Company><Code>"
                               + companycode + "</Code></Company><EnterpriseID>" + enterpriseid + "</EnterpriseID><ServerID>"
                               + serverid + "</ServerID></DataContext></ShipmentRequest></UniversalShipmentRequest>";



        }


        /// <summary>
        /// Reads both files whole and compares them byte by byte. A missing file makes
        /// File.ReadAllBytes throw, and nothing here catches it.
        /// </summary>
        public static bool AreFileContentsEqual(string path1, string path2)
        {
            return File.ReadAllBytes(path1).SequenceEqual(File.ReadAllBytes(path2));
        }

        /// <summary>
        /// Lengths are compared first, so files of different sizes are never read, and two empty
        /// files return true without reading either. FileInfo.Length throws for a file that does
        /// not exist.
        /// </summary>
        public static bool AreFileContentsEqual(System.IO.FileInfo fi1, System.IO.FileInfo fi2)
        {
            return fi1.Length == fi2.Length
                && (fi1.Length == 0
                    || File.ReadAllBytes(fi1.FullName).SequenceEqual(File.ReadAllBytes(fi2.FullName)));
        }

        /// <summary>
        /// Numbers the entries from 1 and adds one seven-cell row per entry through createrow,
        /// filling the cells according to how much of the model is present. An empty list still
        /// builds the table markup but returns an empty string, so callers can treat empty as
        /// nothing to send.
        /// </summary>
        public static string getBody(this List<ErrorFile> ErrorFiles, Logger log)
        {
            string body = string.Empty;
            log.Information("Create email body");
            // This header row is one blank cell spanning all seven columns; the column titles form
            // the first body row below.
            string headerTable = @"<table class=""border-collapse:collapse;border-color:#93a1a1;border-spacing:0;margin:0px auto;""><thead>"
                + @"<tr><th style = ""background-color:#657b83;border-color:#93a1a1;border-style:solid;border-width:1px;color:#fdf6e3;font-family:Arial, sans-serif;font-size:22px;font-weight:normal;overflow:hidden;padding:5px 5px;word-break:normal;"" colspan=""7""><p><b> </b></p></th></tr>"
                + @"</thead>";
            string table = "<tbody>";
            // The title cells alternate the same two shades as createrow, starting with the
            // lighter #fdf6e3, so the titles and data cells line up in colour.
            table += "<tr>" +
                     "<td style=\"text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:5px 5px;word-break:normal;\">#</td>" +
                     "<td style=\"text-align:center;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;\">Integration Type</td>" +
                     "<td style=\"text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;\">RecipientID</td>" +
                     "<td style=\"text-align:center;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;\">File</td>" +
                     "<td style=\"text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;\">Latest Creation Time UTC</td>" +
                     "<td style=\"text-align:center;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;\">SendTo</td>" +

                     "<td style=\"text-align:center;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:10px 5px;word-break:normal;\">Error Msg.</td></tr>"
                    ;

            int index = 0;

            foreach (ErrorFile item in ErrorFiles)
            {
                FileInfo file = new FileInfo(item.filename);
                index++;
                // With no model, only the number, file path and creation time are filled, and
                // "Settings not found!" goes in the Integration Type column.
                if (item.model == null)
                {
                    table += createrow(index.ToString(), "Settings not found!", "", file.FullName, file.CreationTime.ToString(), "", "");
                    continue;
                }

                // With a model but no purpose, the last column shows errormsg, or "message purpose
                // not found" when errormsg is null or empty.
                if (item.model.msgpurpose == null)
                {
                    if (string.IsNullOrEmpty(item.model.errormsg)) table += createrow(index.ToString(), "", "", file.FullName, file.CreationTime.ToString(), "", "message purpose not found");
                    else table += createrow(index.ToString(), "", "", file.FullName, file.CreationTime.ToString(), "", item.model.errormsg);
                    continue;
                }

                // The RecipientID cell joins Id and RecipientId with ~, so Id 12 and RecipientId
                // "R1" show "12~R1". Only the first send's uri is shown, and an empty sends list
                // shows "settings not found" in place of errormsg.
                if (item.model.sends.Any()) table += createrow(index.ToString(), item.model.msgpurpose.IntegrationType, item.model.msgpurpose.Id + "~" + item.model.msgpurpose.RecipientId, file.FullName, file.CreationTime.ToString(), item.model.sends[0].uri, item.model.errormsg);
                else table += createrow(index.ToString(), item.model.msgpurpose.IntegrationType, item.model.msgpurpose.Id + "~" + item.model.msgpurpose.RecipientId, file.FullName, file.CreationTime.ToString(), "", "settings not found");

            }
            table += "</tbody></table>";
            body += headerTable + table;
            if (!ErrorFiles.Any())
            {
                log.Information("======> No files found");
                return string.Empty;
            }
            else
            {
                log.Information("Success creating email body.");
                return "<p><b>Hello,<br>This are the file that are pending or not being process/pickup by our integration.</b></p>" + body;
            }
        }

        /// <summary>
        /// Wraps each value in a td and alternates shades by position: 1st, 3rd, 5th and 7th cells
        /// get #fdf6e3, even positions get #eee8d5. The number of cells equals the number of
        /// arguments, and values are inserted as given.
        /// </summary>
        private static string createrow(params string[] value)
        {
            string row = "<tr>";
            int i = 1;
            foreach (string val in value)
            {
                if (i % 2 == 0) row += "<td style=\"text-align:left;vertical-align:top;background-color:#eee8d5;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:15px 10px;word-break:normal;\">" + val + "</td>";
                else row += "<td style=\"text-align:left;vertical-align:top;background-color:#fdf6e3;border-color:#93a1a1;border-style:solid;border-width:1px;color:#002b36;font-family:Arial, sans-serif;font-size:14px;overflow:hidden;padding:15px 10px;word-break:normal;\">" + val + "</td>";
                i++;
            }
            row += "</tr>";
            return row;
        }

        /// <summary>
        /// Reads each public property of obj by reflection and stores its value under the
        /// property's name, with the name passed through ToSafeLowerString when useLowerCaseForKeys
        /// is set. Nulls stay null, non-string collections become lists and class-typed values
        /// become nested dictionaries. For example, { Name="A", Tags=["x"], Child={ Id=1 } } gives
        /// { "Name":"A", "Tags":["x"], "Child":{ "Id":1 } } without lowercasing.
        /// </summary>
        public static Dictionary<string, object> ConvertToDictionary<T>(this T obj, bool useLowerCaseForKeys)
        {
            var dict = new Dictionary<string, object>();
            var properties = obj.GetType().GetProperties();

            foreach (var property in properties)
            {
                var key = useLowerCaseForKeys ? property.Name.ToSafeLowerString() : property.Name;
                var value = property.GetValue(obj);

                // Check if value is not null before trying to convert to IEnumerable
                if (value != null)
                {
                    // Every non-string enumerable becomes a list: strings and values such as numbers
                    // stay as they are, other items become dictionaries of their properties.
                    if (value is System.Collections.IEnumerable enumerable && !(value is string))
                    {
                        var list = new List<object>();
                        foreach (object item in enumerable)
                        {
                            list.Add(item is string || item.GetType().IsValueType ? item : item.ConvertToDictionary(useLowerCaseForKeys));
                        }
                        value = list;
                    }
                    else if (property.PropertyType.IsClass &&
                             property.PropertyType != typeof(string) &&
                             property.PropertyType != typeof(byte) &&
                             property.PropertyType != typeof(int) &&
                             property.PropertyType != typeof(long) &&
                             property.PropertyType != typeof(float) &&
                             property.PropertyType != typeof(double) &&
                             property.PropertyType != typeof(decimal) &&
                             property.PropertyType != typeof(char) &&
                             property.PropertyType != typeof(bool))
                    {
                        value = value.ConvertToDictionary(useLowerCaseForKeys);
                    }
                }

                // The indexer replaces any earlier value under the same key instead of throwing as
                // Add would.
                dict[key] = value;
            }

            return dict;
        }

        /// <summary>
        /// Reverses ConvertToDictionary for flat data: it creates T with its parameterless
        /// constructor and copies each entry whose key names a writable public instance property,
        /// skipping all other keys. Conversion errors from Convert.ChangeType, such as a nested
        /// dictionary aimed at a class-typed property, propagate to the caller.
        /// </summary>
        public static T ConvertToModel<T>(this Dictionary<string, object> dictionary, bool useLowerCaseForKeys = false) where T : new()
        {
            var model = new T();

            foreach (var kvp in dictionary)
            {
                var propertyName = useLowerCaseForKeys ? kvp.Key.ToLowerInvariant() : kvp.Key;
                // IgnoreCase makes the match case-insensitive, so "NAME", "name" and "Name" all
                // find a property Name whatever useLowerCaseForKeys says.
                var property = typeof(T).GetProperty(propertyName,
                                                     System.Reflection.BindingFlags.IgnoreCase |
                                                     System.Reflection.BindingFlags.Public |
                                                     System.Reflection.BindingFlags.Instance);

                if (property != null && property.CanWrite)
                {
                    object value;
                    if (typeof(System.Collections.IEnumerable).IsAssignableFrom(property.PropertyType) && property.PropertyType != typeof(string))
                    {
                        // The element type is the first generic argument, such as int for
                        // List<int>, and a non-generic collection gets object. A new List of that
                        // type is what gets assigned, so the property must accept such a list.
                        var itemType = property.PropertyType.GetGenericArguments().FirstOrDefault() ?? typeof(object);
                        var collection = (System.Collections.IEnumerable)kvp.Value;
                        var list = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(itemType));

                        foreach (var item in collection)
                        {
                            // Each item is converted with invariant culture, so "1.5" becomes 1.5
                            // in a List<double> on any machine. An item that cannot convert
                            // throws.
                            list.Add(Convert.ChangeType(item, itemType, System.Globalization.CultureInfo.InvariantCulture));
                        }

                        value = list;
                    }
                    else
                    {
                        // A Nullable property takes its underlying type, and null stays null.
                        Type type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                        // Example: "42" for an int? property converts through the underlying int
                        // to 42.
                        value = kvp.Value == null ? null : Convert.ChangeType(kvp.Value, type, System.Globalization.CultureInfo.InvariantCulture);
                    }

                    property.SetValue(model, value, null);
                }
            }

            return model;
        }
    }
}
