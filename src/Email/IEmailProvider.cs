/*
 * Disposable contract for sending mail. Each Send overload returns a bool and string pair. The
 * overloads vary by a single recipient or a list, an optional bcc list, and an attachment given as
 * one filename or a dictionary of named MemoryStreams. The body defaults to empty and is treated
 * as HTML unless isHtml is false.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Library.Email
{
    public interface IEmailProvider : IDisposable
    {
        (bool, string) Send(MailMessage message);

        (bool, string) Send(List<string> to, string from, string subject, string body = "", bool isHtml = true);

        (bool, string) Send(string to, List<string> bcc, string from, string subject, string body = "", bool isHtml = true);

        (bool, string) Send(List<string> to, List<string> bcc, string from, string subject, string body = "", bool isHtml = true);

        (bool, string) Send(List<string> to, string from, string subject, string filename, string body = "", bool isHtml = true);

        (bool, string) Send(List<string> to, List<string> bcc, string from, string subject, string filename, string body = "", bool isHtml = true);

        (bool, string) Send(List<string> to, List<string> bcc, string from, string subject, Dictionary<string, System.IO.MemoryStream> filename, string body = "", bool isHtml = true);

        (bool, string) Send(string to, string from, string subject, string body = "", bool isHtml = true);

        (bool, string) Send(string to, string from, string subject, string filename, string body = "", bool isHtml = true);
    }
}
