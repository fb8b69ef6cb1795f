// Stand-in for CargoWise's eHub client (CargoWise.eHub.Adapter and CargoWise.eHub.Common), which no
// package registry serves. It holds only what the library calls: eAdaptorHelper.SendMessage posts the
// file over HTTP, inside a SendStream SOAP envelope, to the service URL it is given.
using System;
using System.IO;
using System.IO.Compression;
using System.Net.Http;
using System.Security;
using System.Text;

namespace CargoWise.eHub.Common
{
    /// <summary>
    /// The SendStream request of the eAdapter streamed service: one message, gzip-compressed and
    /// base64-encoded, naming its recipient, sender and purpose.
    /// </summary>
    public static class SendStreamRequest
    {
        public const string SoapAction = "http://CargoWise.com/eHub/2010/06/eAdapterStreamedService/SendStream";

        public static string Compress(byte[] content)
        {
            using (var stream = new MemoryStream())
            {
                using (var gzip = new GZipStream(stream, CompressionMode.Compress))
                {
                    gzip.Write(content, 0, content.Length);
                }
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static string Envelope(string trackingId, string recipientId, string senderId, string messagePurpose, string payload)
        {
            return "<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\">"
                + "<s:Header><h:SendStreamRequestTrackingID xmlns:h=\"http://CargoWise.com/eHub/2010/06\">" + trackingId + "</h:SendStreamRequestTrackingID></s:Header>"
                + "<s:Body><SendStreamRequest xmlns=\"http://CargoWise.com/eHub/2010/06\"><Payload>"
                + "<Message ApplicationCode=\"UDM\" ClientID=\"" + SecurityElement.Escape(senderId) + "\" RecipientID=\"" + SecurityElement.Escape(recipientId)
                + "\" MessagePurpose=\"" + SecurityElement.Escape(messagePurpose) + "\" TrackingID=\"" + trackingId
                + "\" SchemaName=\"http://www.cargowise.com/Schemas/Universal\" SchemaType=\"Xml\">" + payload + "</Message>"
                + "</Payload></SendStreamRequest></s:Body></s:Envelope>";
        }
    }
}

namespace CargoWise.eHub.Adapter
{
    using CargoWise.eHub.Common;

    public static class eAdaptorHelper
    {
        /// <summary>
        /// Posts the file to serviceUri with Basic authentication; an answer that is not a success
        /// throws.
        /// </summary>
        public static void SendMessage(string file, string serviceUri, string recipientId, string senderId, string username, string password, string messagePurpose)
        {
            string envelope = SendStreamRequest.Envelope(Guid.NewGuid().ToString(), recipientId, senderId, messagePurpose, SendStreamRequest.Compress(File.ReadAllBytes(file)));
            using (var client = new HttpClient())
            using (var request = new HttpRequestMessage(HttpMethod.Post, serviceUri))
            {
                request.Headers.Add("Authorization", "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
                request.Headers.Add("SOAPAction", SendStreamRequest.SoapAction);
                request.Content = new StringContent(envelope, Encoding.UTF8, "text/xml");
                using (var response = client.Send(request))
                {
                    response.EnsureSuccessStatusCode();
                }
            }
        }
    }
}
