/*
 * Carries the SMTP host, port, addresses, credentials and subject for one message, and whether
 * credentials must be supplied.
 */
namespace CobraMote.Email
{
    public class EmailRequest
    {
        public string Host { get; set; }
        public int Port { get; set; }
        public string To { get; set; }
        public string From { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string Subject { get; set; }
        public bool IsAuthorizationRequired { get; set; }
    }
}
