using System.Text.RegularExpressions;

namespace NorlaTia.Droid
{
    public class StringUtil
    {
        /// <summary>
        /// A name, one @ and a domain with a dot, with no spaces: "ann@mail.com" passes, "abc" and
        /// "ann@mail" do not.
        /// </summary>
        public static bool IsValidEmail(string email)
        {
            return !string.IsNullOrEmpty(email) && Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$");
        }
    }
}
