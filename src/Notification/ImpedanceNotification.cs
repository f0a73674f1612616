/*
 * Tracks open and short faults on one amplifier channel of one device. It turns each impedance
 * sample into text with the impedance converter and counts episodes whose text is Open or Short.
 * When the count reaches the threshold, an alert is sent if the configured minutes have passed
 * since the last one, and either way the count starts again from zero.
 */
namespace CobraMote.Notification
{
    using System;
    using System.Threading;

    using CobraMote.Infrastructure;
    using CobraMote.ValueConverters;

    public class ImpedanceNotification : NotificationBase
    {
        public ImpedanceNotification(string ipAddress, int channel)
        {
            IPAddress = ipAddress;
            mChannelNumber = channel;
            mCurrentTripCount = 0;
        }

        private bool mCanIncrement = true;

        private DateTime mLastNotification = DateTime.Now;

        private readonly int mChannelNumber;

        private int mCurrentTripCount;

        private int mNotificationMinutes;

        private bool mNotify;

        private int mThreshold;

        private void UpdateConfiguration(INotificationConfiguration config)
        {
            mThreshold = config.ImpedanceThreshold;
            mNotify = config.ShouldNotifyImpedance;
            mNotificationMinutes = config.ImpedanceMinutes;
        }

        public void Process(INotificationConfiguration config, double impedance)
        {
            UpdateConfiguration(config);

            var converter = new ImpedanceDoubleToStringConverter();
            // Only the exact strings Open and Short count as faults; any other converter output is
            // a normal reading.
            string result = converter.Convert(impedance, typeof (string), null, null).ToString();

            if ((result.Equals("Open") || result.Equals("Short")) && mCanIncrement)
            {
                mCanIncrement = false;

                var logMessage = string.Format(
                    "IPAddress = {0}, Raw Impedance = {1}, Conversation Result = {2}, Channel {3}, Trip Count = {4}",
                    IPAddress,
                    impedance,
                    result,
                    mChannelNumber,
                    mCurrentTripCount + 1);

                var logService = new NLogLoggerService();
                // Each counted fault is logged at debug level, together with the count it is about
                // to reach.
                logService.Debug(logMessage);

                Interlocked.Increment(ref mCurrentTripCount);
                CheckTripCount(result);
                return;
            }

            // Only a sample other than an open or short re-arms the counter, so one continuous
            // fault counts once.
            if (!mCanIncrement && !(result.Equals("Open") || result.Equals("Short")))
            {
                mCanIncrement = true;
            }
        }

        private void CheckTripCount(string result)
        {
            if (mCurrentTripCount < mThreshold)
            {
                return;
            }

            // The last-alert time moves forward here even when impedance alerts are switched off,
            // so turning them on later still waits out the interval.
            if (DateTime.Now > mLastNotification.AddMinutes(mNotificationMinutes))
            {
                mLastNotification = DateTime.Now;
                SendNotification(result);
            }
            else
            {
                // Inside the interval the count is discarded; for example, with a threshold of 2
                // the next alert needs two fresh episodes after the wait.
                Interlocked.Exchange(ref mCurrentTripCount, 0);
            }
        }

        private void SendNotification(string result)
        {
            Interlocked.Exchange(ref mCurrentTripCount, 0);

            if (!mNotify)
            {
                return;
            }

            var notficationMessage = string.Format("An Open/Short alert has been detected on Channel {0}. Alert = {1}", mChannelNumber, result);
            SendNotifications(notficationMessage);
        }
    }
}
