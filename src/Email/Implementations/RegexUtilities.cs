using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Library.Email.Implementations
{
    /// <summary>
    /// The check from the .NET documentation: the domain is turned into its ASCII (IDN) form, then
    /// the address must be "something@something.something" without spaces.
    /// </summary>
    public static class RegexUtilities
    {
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;

            try
            {
                email = Regex.Replace(email, @"(@)(.+)$", match => match.Groups[1].Value + new IdnMapping().GetAscii(match.Groups[2].Value), RegexOptions.None, TimeSpan.FromMilliseconds(200));
                return Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$", RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                return false;
            }
            catch (ArgumentException)
            {
                return false;
            }
        }
    }
}
