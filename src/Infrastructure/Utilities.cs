using System.Net;
using System.Net.Mail;
using System.Net.Sockets;

namespace CobraMote.Infrastructure
{
    public static class Utilities
    {
        /// <summary>
        /// True for an IPv4 address written as four dotted numbers, such as "192.168.1.20".
        /// </summary>
        public static bool ValidateIP(string ipAddress)
        {
            IPAddress address;
            return !string.IsNullOrEmpty(ipAddress)
                   && ipAddress.Split('.').Length == 4
                   && IPAddress.TryParse(ipAddress, out address)
                   && address.AddressFamily == AddressFamily.InterNetwork;
        }

        /// <summary>
        /// True when the text, trimmed, is a single plain e-mail address.
        /// </summary>
        public static bool ValidateEmailAddress(string emailAddress)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
            {
                return false;
            }

            try
            {
                var address = new MailAddress(emailAddress.Trim());
                return address.Address == emailAddress.Trim();
            }
            catch (System.FormatException)
            {
                return false;
            }
        }
    }
}
