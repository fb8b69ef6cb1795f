/*
 * Sends files by mail through a local SMTP server and checks what was delivered. The constructor
 * copies that server's host and port into the app settings and empties its maildir, so each test
 * sees only its own mail. Received reads the delivered messages back from the maildir. The
 * validator test fixes where the four address checkers agree and where they part.
 */
using Library.Email;
using MimeKit;
using System;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace Library.Tests
{
    public class EmailTests : TestBase
    {
        /// <summary>The maildir of the SMTP server that tests/run.sh starts.</summary>
        private readonly string _mail = Path.Combine(Environment.GetEnvironmentVariable("SMTP_MAILDIR") ?? throw new InvalidOperationException("SMTP_MAILDIR is not set: run the tests with bash tests/run.sh"), "new");

        public EmailTests()
        {
            foreach (string mail in Directory.GetFiles(_mail))
                File.Delete(mail);
            GlobalVariables.appsettings["SmtpHost"] = Environment.GetEnvironmentVariable("SMTP_HOST");
            GlobalVariables.appsettings["SmtpPort"] = Environment.GetEnvironmentVariable("SMTP_PORT");
        }

        /// <summary>
        /// Sorting by the To text lets assertions compare mails in recipient order, whatever order
        /// they were delivered in.
        /// </summary>
        private MimeMessage[] Received => Directory.GetFiles(_mail).Select(f => MimeMessage.Load(f)).OrderBy(m => m.To.ToString()).ToArray();

        [Fact]
        public void EadapterToEmailMailsTheFileToEveryAddressAndFailsForTheRest()
        {
            string file = Incoming("<UniversalShipment/>");

            // The middle send's uri is not an address.
            var result = Procedures.eadapter_to_email(file, Log, Model(new tblSend { uri = "one@example.com" }, new tblSend { uri = "not an address" }, new tblSend { uri = "two@example.com" }));

            // One bad address makes the whole call fail, yet the other two are still mailed.
            Assert.False(result.Item1);
            // The message keeps its trailing space.
            Assert.Equal("RECIP Please contact the developer to setup the Sending url. ", result.Item2);
            MimeMessage[] mails = Received;
            Assert.Equal(new[] { "one@example.com", "two@example.com" }, mails.Select(m => m.To.Mailboxes.Single().Address));
            Assert.All(mails, mail =>
            {
                // The subject is a fixed prefix followed by the file name.
                Assert.Equal("DALRIVIO Integration: file.xml", mail.Subject);
                Assert.Equal("Please see the attachment file.", mail.HtmlBody);
                MimePart attachment = (MimePart)mail.Attachments.Single();
                Assert.Equal("file.xml", attachment.FileName);
                using var content = new MemoryStream();
                attachment.Content.DecodeTo(content);
                // The attachment carries the file's bytes unchanged.
                Assert.Equal("<UniversalShipment/>", Encoding.UTF8.GetString(content.ToArray()));
            });
            // The failure is also written to the error log.
            Assert.Contains("RECIP Please contact the developer to setup the Sending url.", ErrorLog());
        }

        [Fact]
        public void EadapterToEmailWithoutSendsIsRefused()
        {
            // An empty model gives the same failure and sends nothing.
            var result = Procedures.eadapter_to_email(Incoming("<x/>"), Log, Model());

            Assert.False(result.Item1);
            Assert.Equal("RECIP Please contact the developer to setup the Sending url. ", result.Item2);
            Assert.Empty(Received);
        }

        [Fact]
        public void ValidatorsJudgeByTheirOwnRules()
        {
            string[] valid = { "john.doe@example.com", "a+b@sub.example.org" };
            string[] invalid = { "plainaddress", "two@@example.com", ".dot@example.com", "a@b@c.com" };
            foreach (string address in valid)
            {
                // All four checkers accept these common addresses.
                Assert.True(EmailAddressValidator.Msdn(address), address);
                Assert.True(EmailAddressValidator.ReferenceSource(address), address);
                Assert.True(EmailAddressValidator.Haacked(address), address);
                Assert.True(EmailAddressValidator.JStedfast(address), address);
            }
            foreach (string address in invalid)
            {
                // Only two checkers are held to the whole invalid list; the others are checked
                // case by case below.
                Assert.False(EmailAddressValidator.Haacked(address), address);
                Assert.False(EmailAddressValidator.JStedfast(address), address);
            }
            Assert.False(EmailAddressValidator.Msdn("plainaddress"));
            Assert.False(EmailAddressValidator.Msdn("with space@example.com"));
            Assert.False(EmailAddressValidator.ReferenceSource("plainaddress"));
            Assert.False(EmailAddressValidator.ReferenceSource("two@@example.com"));
            Assert.False(EmailAddressValidator.ReferenceSource(""));
            // A quoted local part ends only at a quote after an even run of backslashes.
            Assert.True(EmailAddressValidator.JStedfast("\"a\\\\\"@example.com"));
            // Three backslashes leave the final quote escaped, so the local part never closes and
            // the address is refused.
            Assert.False(EmailAddressValidator.JStedfast("\"a\\\\\\\"@example.com"));

            // A domain without a dot: the parser takes it, the three pattern rules do not.
            Assert.True(EmailAddressValidator.ReferenceSource("admin@localhost"));
            Assert.False(EmailAddressValidator.Msdn("admin@localhost"));
            Assert.False(EmailAddressValidator.Haacked("admin@localhost"));
            Assert.False(EmailAddressValidator.JStedfast("admin@localhost"));
            // International characters: JStedfast is called allowing them, Haacked's pattern is ASCII.
            Assert.True(EmailAddressValidator.JStedfast("jörg@exämple.de"));
            Assert.False(EmailAddressValidator.Haacked("jörg@exämple.de"));
        }
    }
}
