using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using CobraMote.Infrastructure;
using CobraMote.Model;

namespace CobraMote.Email
{
    /// <summary>
    /// Sends alert mail over SMTP with SSL always on.
    /// </summary>
    public class EmailService : IEmailService
    {
        /// <summary>
        ///  Sends an email to a user using the paramaters specified in the EmailRequest.
        /// </summary>
        /// <param name="request">Contains parameters which are needed when sending an email.</param>
        /// <param name="user">The user/rcipient the email is to be sent to.</param>
        public bool SendEmail(EmailRequest request, CobraMote.Model.EmailUser user, string messageToSend)
        {
            // A missing host or a malformed address fails like a failed send.
            SmtpClient client = null;
            MailMessage message = null;
            try
            {
                client = new SmtpClient
                             {
                                 Host = request.Host,
                                 Port = request.Port,
                                 EnableSsl = true,
                                 DeliveryMethod = SmtpDeliveryMethod.Network
                             };

                if(request.IsAuthorizationRequired)
                client.Credentials = new NetworkCredential(request.UserName, request.Password);

                var fromAddress = new MailAddress(request.From);
                var toAddress = new MailAddress(user.EmailAddress);

                message = new MailMessage(fromAddress, toAddress)
                              {
                                  Subject = request.Subject,
                                  SubjectEncoding = Encoding.UTF8,
                                  Body = messageToSend,
                                  BodyEncoding = Encoding.UTF8
                              };
                client.Send(message);
                // false means sent.
                return false;
            }
            catch (Exception ex)
            {
                new NLogLoggerService().Error("There was an exception sending an email.", ex);
                return true;
            }
            finally
            {
                if (message != null) message.Dispose();
                if (client != null) client.Dispose();
            }

     }

        /// <summary>
        /// Sends the message via an SmtpClient to each user in the email user list.
        /// </summary>
        /// <param name="messageToSend"></param>
        public void SendEmailToAllUsers(string messageToSend)
        {
            // Host, port, sender, subject and credentials come from the saved e-mail settings.
            var settings = IoC.Resolve<AbstractGlobalSettings>();
            var messageRequestTemplate = new EmailRequest
            {
                Host = settings.EmailHost,
                Port = settings.EmailPort,
                From = settings.EmailFrom,
                Subject = settings.EmailSubject,
                UserName = settings.EmailUsername,
                Password = string.IsNullOrEmpty(settings.EmailPassword) ? string.Empty : new PasswordEncryption().DecryptPassword(settings.EmailPassword),
                IsAuthorizationRequired = settings.EmailRequiresAuthorization
            };

            SmtpClient client;
            try
            {
                client = new SmtpClient
                {
                    Host = messageRequestTemplate.Host,
                    Port = messageRequestTemplate.Port,
                    EnableSsl = true,
                    DeliveryMethod = SmtpDeliveryMethod.Network
                };
            }
            catch (Exception ex)
            {
                // Without a host no mail can go out; this is logged like a failed send.
                new NLogLoggerService().Error("There was an exception sending an email.", ex);
                return;
            }

            if (messageRequestTemplate.IsAuthorizationRequired)
            client.Credentials = new NetworkCredential(messageRequestTemplate.UserName, messageRequestTemplate.Password);

            // Reads the recipient list from the file on every call.
            IEmailUserRepository emailUserRepository = new EmailUserRepository();

            foreach (var user in emailUserRepository.GetEmailUserList())
            {
                // A malformed address or a failed send is logged and the loop moves on to the
                // next user.
                try
                {
                    var fromAddress = new MailAddress(messageRequestTemplate.From);
                    var toAddress = new MailAddress(user.EmailAddress);

                    using (var message = new MailMessage(fromAddress, toAddress)
                    {
                        Subject = messageRequestTemplate.Subject,
                        SubjectEncoding = Encoding.UTF8,
                        Body = messageToSend,
                        BodyEncoding = Encoding.UTF8
                    })
                    {
                        client.Send(message);
                    }
                }
                catch (Exception ex)
                {
                    new NLogLoggerService().Error("There was an exception sending an email.", ex);
                }
               

            }
            client.Dispose();
        }
    }
}
