namespace Library.Email.Implementations.ReferenceSource.System.Net.Mail
{
    /// <summary>
    /// The parser behind System.Net.Mail.MailAddress: a bad address throws FormatException.
    /// </summary>
    public static class MailAddressParser
    {
        public static global::System.Net.Mail.MailAddress ParseAddress(string data)
        {
            return new global::System.Net.Mail.MailAddress(data);
        }
    }
}
