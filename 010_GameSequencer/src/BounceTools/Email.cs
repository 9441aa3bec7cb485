using System.Text.RegularExpressions;

namespace BounceTools
{
    /// <summary>
    /// Email address checks for the sign-up form: one "@", a name before it, and a domain with a
    /// dot after it, no spaces.
    /// </summary>
    public static class Email
    {
        private static readonly Regex _address = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        public static bool IsValid(string address)
        {
            return address != null && _address.IsMatch(address);
        }
    }
}
