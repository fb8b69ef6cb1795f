namespace Library.Email.Implementations.ReferenceSource.System.Net.Mail
{
    /// <summary>
    /// The parser behind System.Net.Mail.MailAddress: a bad address throws FormatException.
    /// </summary>
    public static class MailAddressParser
    {
        public static global::System.Net.Mail.MailAddress ParseAddress(string data)
        {
            if (string.IsNullOrEmpty(data))
                throw new global::System.FormatException("The address is empty.");
            return new global::System.Net.Mail.MailAddress(data);
        }
    }
}
