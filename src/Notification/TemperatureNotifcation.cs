/*
 * Watches one device's temperature readings and converts each to a scaled value. It emails an
 * over-temperature alert when that value reaches the configured threshold, provided alerts are
 * enabled and the minimum interval has passed.
 */
namespace CobraMote.Notification
{
    using System;

    using CobraMote.Infrastructure;

    internal sealed class TemperatureNotifcation : NotificationBase
    {
        public TemperatureNotifcation(string ipAddress)
        {
            mLogger = IoC.Resolve<ILoggerService>();
            IPAddress = ipAddress;
            // Read once here, unlike the other settings, which UpdateConfiguration refreshes on
            // every sample.
            mTempScaling = IoC.Resolve<INotificationConfiguration>().TemperatureScaling;
        }

        private bool mIsNotified;

        private double mMaxTemperature;

        private DateTime mLastNotification = DateTime.Now;

        private int mNotificationMinutes;

        private bool mNotify;

        private void UpdateConfiguration(INotificationConfiguration config)
        {
            mMaxTemperature = config.TemperatureThreshold;
            mNotify = config.ShouldNotifyTemperature;
            mNotificationMinutes = config.TemperatureMinutes;
        }

        public void Process(INotificationConfiguration config, double temperature)
        {
            UpdateConfiguration(config);

            var scale = temperature + mTempScaling;
            // Adds the scaling offset to get x, then computes 10^(x/20)*100: x = 0 gives 100, x =
            // 20 gives 1000 and x = -20 gives 10, so each 20 added to x multiplies the result by
            // ten.
            double convertedTemperature = Math.Pow(10.0, scale / 20.0) * 100;

            // Hysteresis: one alert per crossing of the threshold, re-armed only when the value
            // falls back below it. Within the minutes after the last alert (or after the device
            // was first seen) a crossing waits, so it is sent once they have passed.
            if (convertedTemperature >= mMaxTemperature && !mIsNotified && DateTime.Now > mLastNotification.AddMinutes(mNotificationMinutes))
            {
                string logMessage = string.Format(
                    "IPAddress = {0}, Input = {1}, New Temp = {2}, Max Temp = {3}",
                    IPAddress,
                    temperature,
                    convertedTemperature,
                    mMaxTemperature);

                mLogger.Debug(logMessage);
                SendNotification(convertedTemperature);
                // The latch is set even if SendNotification returned early because alerts are off,
                // so re-enabling them brings no alert until the value drops below the threshold
                // and rises again.
                mIsNotified = true;
            }
            else if (convertedTemperature < mMaxTemperature && mIsNotified)
            {
                mIsNotified = false;
            }
        }

        private void SendNotification(double temperature)
        {
            if (!mNotify)
            {
                return;
            }

            if (DateTime.Now <= mLastNotification.AddMinutes(mNotificationMinutes))
            {
                return;
            }

            // Updated only when an alert is actually sent.
            mLastNotification = DateTime.Now;
            var notificationMessage = string.Format("An over temperature alert has been detected. Temperature = {0} celcius", temperature);
            this.SendNotifications(notificationMessage);
        }

        #region Private fields

        private readonly ILoggerService mLogger;

        private readonly double mTempScaling;

        #endregion
    }
}
