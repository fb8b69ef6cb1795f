/*
 * Drives the delivery methods of Procedures against a local HTTP Endpoint and checks each request
 * it recorded: method, headers, content type and body. A test writes an incoming file with
 * Incoming, builds the recipient model JSON with Model from a tblSend aimed at the endpoint, calls
 * a procedure and reads its (bool, string) result. The string serves as the assertion message when
 * the bool is false. Some procedures take a deserialized RecipientIntegrationModel instead of the
 * JSON. Failures are also checked against ErrorLog.
 */
using Library.Cryption;
using Library.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Xunit;

namespace Library.Tests
{
    public class HttpDeliveryTests : TestBase
    {
        /// <summary>
        /// Interchange wraps Shipment in a Body and starts with an XML declaration; each procedure
        /// either sends the file whole or pulls the inner document out.
        /// </summary>
        private const string Shipment = "<UniversalShipment xmlns=\"http://www.cargowise.com/Schemas/Universal/2011/11\"><Shipment><WayBillNumber>WB1</WayBillNumber></Shipment></UniversalShipment>";
        private const string Transaction = "<UniversalTransaction xmlns=\"http://www.cargowise.com/Schemas/Universal/2011/11\"><TransactionInfo><Number>T1</Number></TransactionInfo></UniversalTransaction>";
        private const string Interchange = "<?xml version=\"1.0\" encoding=\"utf-8\"?><UniversalInterchange xmlns=\"http://www.cargowise.com/Schemas/Universal/2011/11\"><Header><SenderID>S</SenderID></Header><Body>" + Shipment + "</Body></UniversalInterchange>";
        /// <summary>
        /// Records every request it receives; xUnit builds a new class instance per fact, so
        /// Requests holds only this fact's traffic.
        /// </summary>
        private readonly Endpoint _endpoint = new Endpoint();

        /// <summary>
        /// path is appended to the endpoint's Url; username and password are the pair Basic
        /// encodes, and the company and server codes reappear in the envelopes.
        /// </summary>
        private tblSend Send(string path = "in") => new tblSend { uri = _endpoint.Url + path, username = "user", password = "secret", company_code = "COMP", server_id = "SRV", enterprise_id = "ENT" };

        /// <summary>
        /// The header a procedure must send for this send: the ASCII bytes of user:secret in
        /// base64.
        /// </summary>
        private static string Basic => "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:secret"));

        /// <summary>
        /// Finds the one element named Message whatever its namespace, then base64-decodes, gunzips
        /// and reads it as UTF-8; Single throws if the envelope has none or several.
        /// </summary>
        private static string Payload(string envelope)
        {
            string message = XDocument.Parse(envelope).Descendants().Single(e => e.Name.LocalName == "Message").Value.Trim();
            return Encoding.UTF8.GetString(Crypt.Decompress(Convert.FromBase64String(message)));
        }

        /// <summary>The recipient's OAuth settings file, as eadapter_to_dorratec reads it.</summary>
        private void OAuthSettings(string uri)
        {
            // Written as plain JSON under Work/oAuthSettings and named by the recipient RECIP;
            // client_secret differs from the send password so the log check can tell them apart.
            string settings = Path.Combine(Work, "oAuthSettings", "RECIP.bin");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            File.WriteAllText(settings, JsonConvert.SerializeObject(new DORRATEC_oAuth { uri = uri, client_id = "cid", scope = "sc", client_secret = "secret-cs", grant_type = "client_credentials" }));
        }

        public override void Dispose()
        {
            // The endpoint is released before the base class cleans up.
            _endpoint.Dispose();
            base.Dispose();
        }

        [Fact]
        public void OutboundEadapterPostsTheFileInASendStreamEnvelope()
        {
            string file = Incoming(Interchange);

            // Both outbound procedures get the same file, so both requests must carry identical
            // content.
            var first = Procedures.ver_one_to_outboundeadapter(file, Log, Model(Send()));
            var second = Procedures.eadapter_to_outboundeadapter(file, Log, Model(Send()));

            Assert.True(first.Item1, first.Item2);
            Assert.True(second.Item1, second.Item2);
            Assert.Equal(2, _endpoint.Requests.Count);
            Assert.All(_endpoint.Requests, r =>
            {
                Assert.Equal("POST", r.Method);
                Assert.Equal(Basic, r.Headers["Authorization"]);
                // The envelope carries the whole interchange, declaration included, gzipped inside
                // Message.
                Assert.Equal(Interchange, Payload(r.Body));
                XElement message = XDocument.Parse(r.Body).Descendants().Single(e => e.Name.LocalName == "Message");
                // RecipientID is filled from the send's company code, ClientID from its server id,
                // and MessagePurpose from the model.
                Assert.Equal(("COMP", "SRV", "PURPOSE"), ((string)message.Attribute("RecipientID"), (string)message.Attribute("ClientID"), (string)message.Attribute("MessagePurpose")));
            });
        }

        [Fact]
        public void InboundEadapterPostsTheShipmentOutOfTheInterchange()
        {
            string file = Incoming(Interchange);

            var result = Procedures.eadapter_to_inboundeadapter(file, Log, Model(Send()));
            // The second variant takes the deserialized model rather than its JSON.
            var second = Procedures.eadapter_to_inboundeadapter2(file, Log, JsonConvert.DeserializeObject<RecipientIntegrationModel>(Model(Send())));

            Assert.True(result.Item1, result.Item2);
            Assert.True(second.Item1, second.Item2);
            Assert.All(_endpoint.Requests, r =>
            {
                Assert.Equal("POST", r.Method);
                Assert.StartsWith("application/xml", r.ContentType);
                Assert.Equal(Basic, r.Headers["Authorization"]);
                // Only the Shipment is posted, without the interchange wrapper and without the
                // namespace declaration.
                Assert.Equal("<UniversalShipment><Shipment><WayBillNumber>WB1</WayBillNumber></Shipment></UniversalShipment>", r.Body);
            });
            Assert.Equal(2, _endpoint.Requests.Count);
            var transaction = Procedures.eadapter_to_inboundeadapter2(Incoming(Transaction, "t.xml"), Log, JsonConvert.DeserializeObject<RecipientIntegrationModel>(Model(Send())));
            Assert.True(transaction.Item1, transaction.Item2);
            // A transaction file is unwrapped the same way; it is the third request because the
            // two above came first.
            Assert.Equal(("POST", "<UniversalTransaction><TransactionInfo><Number>T1</Number></TransactionInfo></UniversalTransaction>"), (_endpoint.Requests[2].Method, _endpoint.Requests[2].Body));
        }

        [Fact]
        public void XmlEventApiPostsWithItsContentType()
        {
            string file = Incoming(Interchange);

            var application = Procedures.eadapter_to_xmleventapi_contentTypeApplication(file, Log, Model(Send()));
            var text = Procedures.eadapter_to_xmleventapi_contentTypeText(file, Log, Model(Send()));

            Assert.True(application.Item1, application.Item2);
            Assert.True(text.Item1, text.Item2);
            Assert.StartsWith("application/xml", _endpoint.Requests[0].ContentType);
            // The application variant drops everything up to and including ?>, the XML
            // declaration, while the text variant posts the file unchanged.
            Assert.Equal(Interchange.Substring(Interchange.IndexOf("?>") + 2), _endpoint.Requests[0].Body);
            Assert.StartsWith("text/xml", _endpoint.Requests[1].ContentType);
            Assert.Equal(Interchange, _endpoint.Requests[1].Body);
        }

        [Fact]
        public void ApiPostsJsonWithTheCompanyCodeAsUser()
        {
            string file = Incoming(Shipment);

            var result = Procedures.eadapter_to_api(file, Log, Model(Send()));

            Assert.True(result.Item1, result.Item2);
            var request = _endpoint.Requests.Single();
            Assert.StartsWith("application/json", request.ContentType);
            Assert.Equal(Basic, request.Headers["Authorization"]);
            JObject body = JObject.Parse(request.Body);
            // user_id comes from the send's company_code, and xmlString carries the file text as a
            // JSON string.
            Assert.Equal("COMP", (string)body["user_id"]);
            Assert.Equal(Shipment, (string)body["xmlString"]);
        }

        [Fact]
        public void SoapPostsWithBasicAuthOrWithXHeaders()
        {
            string file = Incoming(Shipment);
            var model = JsonConvert.DeserializeObject<RecipientIntegrationModel>(Model(Send()));
            // The targeturl set on the model is what eadapter_to_soap_v1 must forward as
            // x-target-url.
            model.targeturl = "http://target.example/service";

            var basic = Procedures.eadapter_to_soap(file, Log, Model(Send()));
            var headers = Procedures.eadapter_to_soap_v1(file, Log, model);

            Assert.True(basic.Item1, basic.Item2);
            Assert.True(headers.Item1, headers.Item2);
            Assert.Equal(Basic, _endpoint.Requests[0].Headers["Authorization"]);
            Assert.Equal(Shipment, _endpoint.Requests[0].Body);
            var request = _endpoint.Requests[1];
            // The _v1 variant sends no Authorization header; the credentials travel in x-username
            // and x-password instead.
            Assert.Null(request.Headers["Authorization"]);
            Assert.Equal("user", request.Headers["x-username"]);
            Assert.Equal("secret", request.Headers["x-password"]);
            Assert.Equal("http://target.example/service", request.Headers["x-target-url"]);
            Assert.Equal(Shipment, request.Body);
        }

        [Fact]
        public void SoapEnvelopeCarriesTheGzippedFileAndTheTrackingId()
        {
            string guid = Guid.NewGuid().ToString();
            // The guid in the file name must reappear as the envelope's TrackingID.
            string file = Incoming(Shipment, $"XUS_{guid}.xml");
            var model = JsonConvert.DeserializeObject<RecipientIntegrationModel>(Model(Send()));

            // The local zone is forced to one far from UTC and the cache cleared so
            // TimeZoneInfo.Local rereads TZ; a Created stamp written in local time would then fall
            // hours outside the five-minute window checked below.
            string zone = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "Asia/Tokyo");
            TimeZoneInfo.ClearCachedData();
            (bool, string) plain, contentType, header;
            try
            {
                plain = Procedures.eadaptor_to_soapenvelop(file, Log, Model(Send()));
                contentType = Procedures.eadaptor_to_soapenvelop_contenttype(file, Log, model, "text/xml");
                header = Procedures.eadaptor_to_soapenvelop_header(file, Log, model);
            }
            finally
            {
                // The zone is process-wide, so TZ is restored and the cache cleared again even
                // when a call throws.
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }

            Assert.True(plain.Item1, plain.Item2);
            Assert.True(contentType.Item1, contentType.Item2);
            Assert.True(header.Item1, header.Item2);
            Assert.Equal(3, _endpoint.Requests.Count);
            Assert.All(_endpoint.Requests, r =>
            {
                Assert.Equal("http://CargoWise.com/eHub/2010/06/eAdapterStreamedService/SendStream", r.Headers["soapAction"]);
                Assert.Contains($"TrackingID=\"{guid}\"", r.Body);
                Assert.Equal(Shipment, Payload(r.Body));
                string created = XDocument.Parse(r.Body).Descendants().Single(e => e.Name.LocalName == "Created").Value;
                // Created is read as UTC and must lie within the last five minutes, so the
                // envelope holds the current UTC time.
                Assert.InRange(XmlConvert.ToDateTime(created, XmlDateTimeSerializationMode.Utc), DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
            });
            // Only the contenttype variant was given text/xml; its Password element carries the
            // send's password.
            Assert.StartsWith("text/xml", _endpoint.Requests[1].ContentType);
            Assert.Equal("secret", XDocument.Parse(_endpoint.Requests[1].Body).Descendants().Single(e => e.Name.LocalName == "Password").Value);
        }

        [Fact]
        public void DorratecGetsATokenThenPostsWithBearer()
        {
            // A second endpoint answers every request as the token service.
            using var auth = new Endpoint(r => (200, "{\"token_type\":\"Bearer\",\"access_token\":\"TOKEN1\"}"));
            OAuthSettings(auth.Url);
            string file = Incoming(Shipment);

            string logfile = Path.Combine(Work, "dorratec.log");
            (bool, string) result;
            // The file logger is disposed before the file is read, which flushes the lines written
            // during the call.
            using (var log = new LoggerConfiguration().WriteTo.File(logfile).CreateLogger())
                result = Procedures.eadapter_to_dorratec(file, log, Model(Send()));

            Assert.True(result.Item1, result.Item2);
            string logged = File.ReadAllText(logfile);
            // The log names the client_secret field but never its value.
            Assert.Contains("client_secret", logged);
            Assert.DoesNotContain("secret-cs", logged);
            var token = auth.Requests.Single();
            Assert.StartsWith("application/x-www-form-urlencoded", token.ContentType);
            // The token request is a form post of the four settings, in this order.
            Assert.Equal("client_id=cid&scope=sc&client_secret=secret-cs&grant_type=client_credentials", token.Body);
            var post = _endpoint.Requests.Single();
            // The token_type and access_token of the token answer make up the Authorization header
            // of the post that follows.
            Assert.Equal("Bearer TOKEN1", post.Headers["Authorization"]);
            Assert.Equal(Shipment, post.Body);
        }

        [Fact]
        public void DorratecWithoutAnAccessTokenSendsNothingAndFails()
        {
            // The token answer lacks access_token.
            using var auth = new Endpoint(r => (200, "{\"token_type\":\"Bearer\"}"));
            OAuthSettings(auth.Url);

            var result = Procedures.eadapter_to_dorratec(Incoming(Shipment), Log, Model(Send()));

            Assert.False(result.Item1);
            Assert.Empty(_endpoint.Requests);
        }

        [Fact]
        public void NoSendsIsRefusedAndLogged()
        {
            string file = Incoming(Shipment);
            // Model is called without any send, so every procedure below has no URL to post to.
            string none = Model();

            var results = new[]
            {
                Procedures.ver_one_to_outboundeadapter(file, Log, none),
                Procedures.eadapter_to_xmleventapi_contentTypeApplication(file, Log, none),
                Procedures.eadapter_to_api(file, Log, none),
                Procedures.eadapter_to_soap(file, Log, none),
                Procedures.eadaptor_to_soapenvelop(file, Log, none),
                Procedures.eadapter_to_dorratec(file, Log, none),
            };

            Assert.All(results, r =>
            {
                Assert.False(r.Item1);
                Assert.Contains("Please contact the developer to setup the Sending url.", r.Item2);
            });
            // The error log line starts with the recipient id RECIP.
            Assert.Contains("RECIP Please contact the developer to setup the Sending url.", ErrorLog());
            Assert.Empty(_endpoint.Requests);
        }

        [Fact]
        public void FailingEndpointGivesFalseWithTheStatus()
        {
            // Paths ending in bad get 400; every other path gets 500.
            using var failing = new Endpoint(r => (r.Path.EndsWith("bad") ? 400 : 500, "nope"));
            string file = Incoming(Shipment);
            tblSend bad = Send(), error = Send();
            bad.uri = failing.Url + "bad";
            error.uri = failing.Url + "error";

            var outbound = Procedures.eadapter_to_outboundeadapter(file, Log, Model(error));
            var text = Procedures.eadapter_to_xmleventapi_contentTypeText(file, Log, Model(bad));
            var soap = Procedures.eadapter_to_soap(file, Log, Model(error));
            var api = Procedures.eadapter_to_api(file, Log, Model(bad));
            var application = Procedures.eadapter_to_xmleventapi_contentTypeApplication(file, Log, Model(bad));
            string transaction = Incoming(Transaction, "t.xml");
            var inbound = Procedures.eadapter_to_inboundeadapter(transaction, Log, Model(bad));
            var inbound2 = Procedures.eadapter_to_inboundeadapter2(transaction, Log, JsonConvert.DeserializeObject<RecipientIntegrationModel>(Model(bad)));
            var inbound2Shipment = Procedures.eadapter_to_inboundeadapter2(file, Log, JsonConvert.DeserializeObject<RecipientIntegrationModel>(Model(error)));

            Assert.False(outbound.Item1);
            // The outbound procedure reports the numeric status, 500.
            Assert.Contains("500", outbound.Item2);
            Assert.False(text.Item1);
            Assert.Contains("400", text.Item2);
            Assert.False(soap.Item1);
            // eadapter_to_soap reports the status by name, InternalServerError, not by number.
            Assert.Contains("InternalServerError", soap.Item2);
            Assert.False(api.Item1);
            Assert.Contains("400", api.Item2);
            // These four need only fail; their messages are not checked.
            Assert.All(new[] { application, inbound, inbound2, inbound2Shipment }, r => Assert.False(r.Item1));
            // The error log holds the model as JSON with its RecipientId, yet the password secret
            // appears nowhere in it.
            Assert.Contains("\"RecipientId\":\"RECIP\"", ErrorLog());
            Assert.DoesNotContain("secret", ErrorLog());
        }
    }
}
