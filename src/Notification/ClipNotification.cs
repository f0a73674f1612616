/*
 * Counts clip episodes for one device. Once the count reaches the configured threshold it resets
 * it, and it emails an alert if clip alerts are on and the configured minutes have passed since
 * the last clip alert or since construction.
 */
namespace CobraMote.Notification
{
    using System;
    using System.Threading;

    internal sealed class ClipNotification : NotificationBase
    {
        public ClipNotification(string ipAddress)
        {
            IPAddress = ipAddress;
            mTripCount = 0;
        }

        private DateTime mLastNotification = DateTime.Now;
        
        private bool mCanIncrement = true;

        private int mNotificationMinutes;

        private bool mNotify;

        private int mThreshold;

        private int mTripCount;

        private void UpdateConfiguration(INotificationConfiguration config)
        {
            mThreshold = config.ClipThreshold;
            mNotify = config.ShouldNotifyClip;
            mNotificationMinutes = config.ClipMinutes;
        }

        public void Process(INotificationConfiguration config, bool isClipped)
        {
            UpdateConfiguration(config);

            // Counts only the first clipped sample of an episode: the flag drops here and is
            // raised again only by an unclipped sample, so a steady clip counts once.
            if (isClipped && mCanIncrement)
            {
                mCanIncrement = false;
                string.Format("IPAddress = {0}, Clip = {1}, Clip Count = {2}", IPAddress, isClipped, mTripCount + 1);
                Interlocked.Increment(ref mTripCount);
                CheckTripCount();
                return;
            }

            // Clipped samples while disarmed leave the flag down; only an unclipped sample re-arms
            // it.
            if (!(isClipped || mCanIncrement))
            {
                mCanIncrement = true;
            }
        }

        private void CheckTripCount()
        {
            if (mTripCount < mThreshold)
            {
                return;
            }
                                
            SendNotification();
        }

        private void SendNotification()
        {
            // The count resets even when the alert is then suppressed, so with a threshold of 3 a
            // suppressed alert needs three new episodes before the next try.
            Interlocked.Exchange(ref mTripCount, 0);
            
            if (mNotify && DateTime.Now > mLastNotification.AddMinutes(mNotificationMinutes))
            {
                mLastNotification = DateTime.Now;
                SendNotifications("A clip alert has been detected.");
            }
        }        
    }
}
