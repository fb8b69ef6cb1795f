using Serilog.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Mail;

namespace Library.Email
{
    /// <summary>
    /// Sends through an SMTP server with System.Net.Mail; port 587 (submission) uses STARTTLS.
    /// </summary>
    public class EmailProvider : IEmailProvider
    {
        private readonly SmtpClient _client;
        private readonly Logger _log;

        public EmailProvider(string host, int port, string username, string password, Logger log)
        {
            _log = log;
            _client = new SmtpClient(host, port)
            {
                Credentials = new NetworkCredential(username, password),
                EnableSsl = port == 587,
                DeliveryMethod = SmtpDeliveryMethod.Network,
            };
        }

        public (bool, string) Send(MailMessage message)
        {
            try
            {
                _log.Information($"Sending email to {message.To} : {message.Subject}");
                _client.Send(message);
                return (true, "Email sent.");
            }
            catch (Exception ex)
            {
                string inner = ex.InnerException != null ? ex.InnerException.Message : string.Empty;
                _log.Error(ex, ex.Message);
                return (false, ex.Message + " " + inner);
            }
        }

        private (bool, string) Send(IEnumerable<string> to, IEnumerable<string> bcc, string from, string subject, IEnumerable<Attachment> attachments, string body, bool isHtml)
        {
            using (MailMessage message = new MailMessage { From = new MailAddress(from), Subject = subject, Body = body, IsBodyHtml = isHtml })
            {
                foreach (string address in to ?? Enumerable.Empty<string>())
                    message.To.Add(address);
                foreach (string address in bcc ?? Enumerable.Empty<string>())
                    message.Bcc.Add(address);
                foreach (Attachment attachment in attachments)
                    message.Attachments.Add(attachment);
                return Send(message);
            }
        }

        private static IEnumerable<Attachment> Files(params string[] filenames)
        {
            return filenames.Where(f => !string.IsNullOrEmpty(f)).Select(f => new Attachment(f)).ToList();
        }

        public (bool, string) Send(List<string> to, string from, string subject, string body = "", bool isHtml = true)
        {
            return Send(to, null, from, subject, Files(), body, isHtml);
        }

        public (bool, string) Send(string to, List<string> bcc, string from, string subject, string body = "", bool isHtml = true)
        {
            return Send(new[] { to }, bcc, from, subject, Files(), body, isHtml);
        }

        public (bool, string) Send(List<string> to, List<string> bcc, string from, string subject, string body = "", bool isHtml = true)
        {
            return Send(to, bcc, from, subject, Files(), body, isHtml);
        }

        public (bool, string) Send(List<string> to, string from, string subject, string filename, string body = "", bool isHtml = true)
        {
            return Send(to, null, from, subject, Files(filename), body, isHtml);
        }

        public (bool, string) Send(List<string> to, List<string> bcc, string from, string subject, string filename, string body = "", bool isHtml = true)
        {
            return Send(to, bcc, from, subject, Files(filename), body, isHtml);
        }

        public (bool, string) Send(List<string> to, List<string> bcc, string from, string subject, Dictionary<string, MemoryStream> filename, string body = "", bool isHtml = true)
        {
            return Send(to, bcc, from, subject, filename.Select(f => new Attachment(f.Value, f.Key)).ToList(), body, isHtml);
        }

        public (bool, string) Send(string to, string from, string subject, string body = "", bool isHtml = true)
        {
            return Send(new[] { to }, null, from, subject, Files(), body, isHtml);
        }

        public (bool, string) Send(string to, string from, string subject, string filename, string body = "", bool isHtml = true)
        {
            return Send(new[] { to }, null, from, subject, Files(filename), body, isHtml);
        }

        public void Dispose()
        {
            _client.Dispose();
        }
    }
}
