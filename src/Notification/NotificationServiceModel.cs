/*
 * Keeps one DeviceNotification per IP address and hands each status sample to the one for its
 * device, creating it on that device's first sample.
 */
namespace CobraMote.Notification
{
    using System.Collections.Concurrent;

    using CobraMote.Model;

    public class NotificationServiceModel
    {
        private readonly ConcurrentDictionary<string, DeviceNotification> mNotifications;

        public NotificationServiceModel()
        {
            mNotifications = new ConcurrentDictionary<string, DeviceNotification>();
        }

        public void Process(DeviceStatusData statusData)
        {
            if (mNotifications.ContainsKey(statusData.IPAddress))
            {
                mNotifications[statusData.IPAddress].Process(statusData);
            }
            else
            {
                // The first sample is processed before the tracker is stored, and it counts toward
                // that tracker's 100 warm-up samples.
                var notification = new DeviceNotification(statusData.IPAddress);
                notification.Process(statusData);
                mNotifications.TryAdd(statusData.IPAddress, notification);
            }
        }
    }
}
