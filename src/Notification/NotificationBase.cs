/*
 * Gives the notification trackers a device IP address and a way to email all users without
 * blocking the caller.
 */
namespace CobraMote.Notification
{
    using System.Threading;

    using Email;

    public abstract class NotificationBase
    {
        public string IPAddress { get; set; }

        public void SendNotifications(string messageText)
        {
            // The email is sent on a thread-pool thread and this method returns at once;
            // UnsafeQueueUserWorkItem does not carry the caller's execution context to that
            // thread.
            ThreadPool.UnsafeQueueUserWorkItem(sender =>
                                               {
                                                   var emailService = new EmailService();
                                                   emailService.SendEmailToAllUsers(FormatMessage(messageText));
                                               }, null);   
        }

        private string FormatMessage(string messageText)
        {
            return string.Format("Device = {0}, Message = {1}", IPAddress, messageText);
        }
    }
}
