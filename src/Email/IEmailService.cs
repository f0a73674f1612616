using CobraMote.Model;

namespace CobraMote.Email
{
    /// <summary>
    /// Sends alert and test mail.
    /// </summary>
    public interface IEmailService
    {
        /// <summary>
        /// Returns true when the mail could not be sent.
        /// </summary>
        bool SendEmail(EmailRequest request, EmailUser user, string messageToSend);

        void SendEmailToAllUsers(string messageToSend);
    }
}
