using System.Text.RegularExpressions;

namespace Library.Email.Implementations
{
    /// <summary>
    /// Phil Haack's pattern: a dot-atom or quoted local part without leading, trailing or double
    /// dots, and a domain with at least one dot and a letters-only top-level label.
    /// </summary>
    public static class HaackedRegex
    {
        public static readonly Regex Regex = new Regex(
            @"^(?!\.)(""([^""\r\\]|\\[""\r\\])*""|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\.)\.)*)(?<!\.)@[a-z0-9][\w\.-]*[a-z0-9]\.[a-z][a-z\.]*[a-z]$",
            RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.Compiled);
    }
}
