using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Library.Email.Implementations
{
    /// <summary>
    /// Checks an address against RFC 5321: a dot-atom or quoted local part of at most 64
    /// characters, and a domain of letter-digit-hyphen labels or an IPv4/IPv6 address literal.
    /// A domain without a dot passes only with allowTopLevelDomains, and non-ASCII characters only
    /// with allowInternational.
    /// </summary>
    public static class JStedfastValidator
    {
        private const string AtomCharacters = "!#$%&'*+-/=?^_`{|}~";

        public static bool Validate(string email, bool allowTopLevelDomains = false, bool allowInternational = false)
        {
            if (string.IsNullOrEmpty(email) || email.Length > 254)
                return false;
            if (!allowInternational && email.Any(c => c >= 128))
                return false;

            int at = email.LastIndexOf('@');
            if (at <= 0 || at > 64 || at == email.Length - 1)
                return false;

            return IsLocalPart(email.Substring(0, at)) && IsDomain(email.Substring(at + 1), allowTopLevelDomains);
        }

        private static bool IsLocalPart(string local)
        {
            if (local.Length > 1 && local[0] == '"' && local[local.Length - 1] == '"')
            {
                string quoted = local.Substring(1, local.Length - 2);
                for (int i = 0; i < quoted.Length; i++)
                {
                    if (quoted[i] == '\\')
                        i++;
                    else if (quoted[i] == '"' || quoted[i] < 32)
                        return false;
                }
                return (quoted.Length - quoted.TrimEnd('\\').Length) % 2 == 0;
            }

            return local.Split('.').All(atom => atom.Length > 0 && atom.All(c => char.IsLetterOrDigit(c) || AtomCharacters.IndexOf(c) >= 0 || c >= 128));
        }

        private static bool IsDomain(string domain, bool allowTopLevelDomains)
        {
            if (domain.StartsWith("[") && domain.EndsWith("]"))
            {
                string literal = domain.Substring(1, domain.Length - 2);
                bool isIPv6 = literal.StartsWith("IPv6:", System.StringComparison.OrdinalIgnoreCase);
                return IPAddress.TryParse(isIPv6 ? literal.Substring(5) : literal, out IPAddress address)
                    && address.AddressFamily == (isIPv6 ? AddressFamily.InterNetworkV6 : AddressFamily.InterNetwork)
                    && (isIPv6 || literal.Split('.').Length == 4);
            }

            string[] labels = domain.Split('.');
            if (labels.Length == 1 && !allowTopLevelDomains)
                return false;

            return labels.All(label => label.Length > 0 && label.Length <= 63 && label[0] != '-' && label[label.Length - 1] != '-'
                && label.All(c => char.IsLetterOrDigit(c) || c == '-' || c >= 128))
                && !labels[labels.Length - 1].All(char.IsDigit);
        }
    }
}
