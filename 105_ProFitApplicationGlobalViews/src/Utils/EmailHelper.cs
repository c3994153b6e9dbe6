using System.Net.Mail;

namespace ProFit.Application.GlobalViews.Utils
{
    /// <summary>
    /// Checks the e-mail addresses the cloud sign-in and password forms take (written from their
    /// use): an address is one that parses as a single mail address and is nothing but that address.
    /// </summary>
    public static class EmailHelper
    {
        public static bool IsEmailAddress(string email)
        {
            return !string.IsNullOrWhiteSpace(email) &&
                   MailAddress.TryCreate(email, out var address) &&
                   address.Address == email;
        }
    }
}
