/*
 * Routes one device's status samples to its clip, temperature and three per-channel impedance
 * trackers. The first 100 samples are dropped, and later ones pass only while user alerts are
 * enabled. Each remaining sample goes to the clip tracker if it is a clip report or, if it is a
 * multiplexer report, to the tracker matching its mux mode. The trackers keep their own counters,
 * so this object must live as long as the device is monitored.
 */
namespace CobraMote.Notification
{
    using System.Threading;

    using CobraMote.Infrastructure;
    using CobraMote.Model;

    internal sealed class DeviceNotification
    {
        public DeviceNotification(string ipAddress)
        {
            // Resolved once from the IoC container; the same configuration object is then passed
            // to each tracker on every sample.
            mConfig = IoC.Resolve<INotificationConfiguration>();

            IPAddress = ipAddress;
            mClipNotification = new ClipNotification(ipAddress);
            mTemperatureNotiifcation = new TemperatureNotifcation(ipAddress);
            mChannel1Impedence = new ImpedanceNotification(ipAddress, 1);
            mChannel2Impedence = new ImpedanceNotification(ipAddress, 2);
            mChannel3Impedence = new ImpedanceNotification(ipAddress, 3);
        }

        public string IPAddress { get; private set; }

        public void Process(DeviceStatusData statusData)
        {
            // Warm-up: calls 1 to 100 only increment the counter, so the 101st sample is the first
            // one examined.
            if (mStartupCount < 100)
            {
                Interlocked.Increment(ref mStartupCount);
                return;
            }

            // Read on every sample, so switching alerts on or off applies at once.
            if (!mConfig.ShouldNotifyUsers)
            {
                return;
            }

            if (statusData.Notification == CobraMoteDevice.NotificationType.Clip)
            {
                mClipNotification.Process(mConfig, statusData.Clip);
            }

            // A clip report stops here; any type other than Multiplexer ends processing.
            if (statusData.Notification != CobraMoteDevice.NotificationType.Multiplexer)
            {
                return;
            }

            // Mux modes other than these four are ignored.
            switch (statusData.CurrentMuxMode)
            {
                case CobraMoteDevice.MuxMode.Temperature:
                    mTemperatureNotiifcation.Process(mConfig, statusData.Temperature);
                    break;
                case CobraMoteDevice.MuxMode.ChannelOneCurrent:
                    mChannel1Impedence.Process(mConfig, statusData.Channel1Impedance);
                    break;
                case CobraMoteDevice.MuxMode.ChannelTwoCurrent:
                    {
                        // Channel two is checked only for SP2L and SP3 and channel three only for
                        // SP2H and SP3, while channel one is checked for every model.
                        if (statusData.DeviceModel == CobraMoteDevice.DeviceModel.SP2L ||
                            statusData.DeviceModel == CobraMoteDevice.DeviceModel.SP3)
                        {
                            mChannel2Impedence.Process(mConfig, statusData.Channel2Impedance);
                        }
                    }

                    break;
                case CobraMoteDevice.MuxMode.ChannelThreeCurrent:
                    {
                        if (statusData.DeviceModel == CobraMoteDevice.DeviceModel.SP2H ||
                            statusData.DeviceModel == CobraMoteDevice.DeviceModel.SP3)
                        {
                            mChannel3Impedence.Process(mConfig, statusData.Channel3Impedance);
                        }
                    }

                    break;
            }
        }

        #region Private fields

        private readonly INotificationConfiguration mConfig;

        private readonly ClipNotification mClipNotification;

        private readonly ImpedanceNotification mChannel1Impedence;

        private readonly ImpedanceNotification mChannel2Impedence;

        private readonly ImpedanceNotification mChannel3Impedence;

        private readonly TemperatureNotifcation mTemperatureNotiifcation;

        private int mStartupCount = 0;

        #endregion
    }
}
