/*
 * Offers four static yes/no checks on one address string. Each check passes the string to a
 * different validator implementation and returns that validator's verdict.
 */
using Library.Email.Implementations.ReferenceSource;
using Library.Email.Implementations.ReferenceSource.System.Net.Mail;
using System;
using Library.Email.Implementations;
using RegexUtilities = Library.Email.Implementations.RegexUtilities;

namespace Library.Email
{
    public static class EmailAddressValidator
    {
        public static bool Msdn(string address)
        {
            return RegexUtilities.IsValidEmail(address);
        }

        public static bool ReferenceSource(string address)
        {
            try
            {
                // The parse runs only to see whether it throws. A FormatException means the
                // address is invalid and becomes false. Any other exception type is not caught and
                // reaches the caller.
                MailAddressParser.ParseAddress(address);
                return true;
            }
            catch(FormatException)
            {
                return false;
            }
        }

        public static bool Haacked(string address)
        {
            return Implementations.HaackedRegex.Regex.IsMatch(address);
        }

        public static bool JStedfast(string address)
        {
            return JStedfastValidator.Validate(address, false, true);
        }

    }
}
