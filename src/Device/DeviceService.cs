/*
 * DeviceService keeps observable lists of amplifiers and groups, adds amplifiers it finds on the
 * network, and polls the ones it has subscribed to. The constructor loads the groups, creates the
 * discovery service, captures the current dispatcher and starts a background thread. Every
 * TimerInterval that thread queues a polling job onto the dispatcher. The job copies the
 * subscription list under mSyncLock, pings each subscribed amplifier and writes its SNMP status
 * into the matching CDevice. ScanNetwork adds new reachable devices through SaveAmp, which also
 * subscribes them, and the Set methods map control names to OIDs and write them over SNMP.
 */
namespace CobraMote.Device
{
    using CobraMote.CobraMoteDevice;
    using CobraMote.CobraNet;
    using CobraMote.CobraNetControls;
    using CobraMote.Events;
    using CobraMote.Infrastructure;
    using CobraMote.Model;
    using CobraMote.Notification;
    using CobraMote.Snmp;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Threading;
    using System.Windows.Threading;

    /// <summary>
    /// Device service class.
    /// </summary>
    public class DeviceService : IDeviceService, IPresenter
    {
        #region Constants and Fields

        /// <summary>
        /// Milliseconds the worker thread waits on mWaitEvent between passes of its loop.
        /// </summary>
        private const int TimerInterval = 100;
        /// <summary>
        /// Subscriptions polled by GenerateAndPublishAmpData; Subscribe keeps at most one per MAC
        /// address, and every access here takes mSyncLock.
        /// </summary>
        private readonly List<DeviceSubscription> mSubscribedAmps = new List<DeviceSubscription>();
        /// <summary>
        /// Captured in the constructor; every polling job runs on this dispatcher, so
        /// DeviceCollection is only changed on the thread that built the service.
        /// </summary>
        private readonly Dispatcher mDispatcher;
        /// <summary>
        /// Guards mSubscribedAmps and the handler list of mAmpStatusDataArrived across the worker,
        /// dispatcher and caller threads.
        /// </summary>
        private readonly object mSyncLock = new object();
        /// <summary>
        /// The worker blocks on this with a TimerInterval timeout, which sets the pace of the
        /// polling loop.
        /// </summary>
        private readonly AutoResetEvent mWaitEvent = new AutoResetEvent(false);
        /// <summary>
        /// Receives every DeviceStatusData raised by saved devices, through OnAmpStatusUpdate.
        /// </summary>
        private readonly NotificationServiceModel mNotificationService;
        /// <summary>
        /// Not readonly, because ReInitializeCobraNetAdapters disposes it and replaces it with a
        /// new instance.
        /// </summary>
        private DiscoveryService mDiscovery;

        #endregion

        #region Properties

        /// <summary>
        /// Devices are looked up here by IPAddress with Single, so the code relies on each address
        /// appearing at most once; ScanNetwork checks for an existing address before it adds a
        /// device.
        /// </summary>
        public ObservableCollection<CDevice> DeviceCollection { get; set; }

        public ObservableCollection<Group> GroupCollection { get; set; }

        #endregion

        #region Events
        /// <summary>
        /// Event for amplefier status data arrived.
        /// </summary>
        private event Action<DeviceStatusInfo> mAmpStatusDataArrived;

        /// <summary>
        /// Occurs when amplifier status data arrives.
        /// </summary>
        public event Action<DeviceStatusInfo> AmpStatusDataArrived
        {
            // Handlers are added and removed under mSyncLock, so subscribers on different threads
            // don't overwrite each other's changes to the delegate.
            add
            {
                lock (mSyncLock)
                {
                    mAmpStatusDataArrived += value;
                }
            }
            remove
            {
                lock (mSyncLock)
                {
                    mAmpStatusDataArrived -= value;
                }
            }
        }

        /// <summary>
        /// Starts with an empty handler, so raising it needs no null check.
        /// </summary>
        public event Action Disposed = delegate { };

        #endregion

        #region Constructors and Destructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DeviceService"/> class.
        /// </summary>
        public DeviceService()
        {
            DeviceCollection = new ObservableCollection<CDevice>();
            GroupCollection = new ObservableCollection<Group>();
            // The discovery options are read from GlobalSettings through GetDiscoveryOptions, the
            // same path ReInitializeCobraNetAdapters uses.
            var discoveryOptions = GetDiscoveryOptions();
            var groupRepo = IoC.Resolve<IGroupRepository>();
            // Copies each group from the repository into GroupCollection once, when the service is
            // built.
            groupRepo.GetGroupList().ForEach(groupToAdd => GroupCollection.Add(groupToAdd));
            mDiscovery = new DiscoveryService(discoveryOptions);
            // Must run on a thread with a running dispatcher loop, such as the UI thread, because
            // the polling jobs are queued here with BeginInvoke.
            mDispatcher = Dispatcher.CurrentDispatcher;
            mNotificationService = new NotificationServiceModel();
            // A background thread, so its endless loop doesn't keep the process alive when the
            // application exits.
            var backgroundWorkerForDeviceData = new Thread(GenerateAmpData) { IsBackground = true, Priority = ThreadPriority.Normal };
            backgroundWorkerForDeviceData.Start();
        }
        #endregion

        #region Implemented Interfaces

        #region IPresenter
        /// <summary>
        /// Publish the notification for the status text.
        /// </summary>
        /// <param name="message">
        /// Message to be submitted in the notification.
        /// </param>
        public void NotifyStatusText(string message)
        {
            // Publishes with this service as the sender, so handlers of StatusTextEvent can tell
            // where the message came from.
            EventPublisher.Publish(new StatusTextEvent(message), this);
        }

        #endregion

        #endregion

        #region Methods

        /// <summary>
        /// Generate amplifier data.
        /// </summary>
        private void  GenerateAmpData()
        {
            Action backgroundDataJob = GenerateAndPublishAmpData;
            // Null at first, so the first pass of the loop queues a job at once.
            DispatcherOperation job = null;
            while (true)
            {
                try
                {
                    // Polling runs on the dispatcher thread, not on this worker thread, so updates
                    // to DeviceCollection happen on the thread that built the service. This thread
                    // queues one job about every TimerInterval, and a new one only once the
                    // previous job has run.
                    if (job == null || job.Status == DispatcherOperationStatus.Completed)
                        job = mDispatcher.BeginInvoke(DispatcherPriority.Background, backgroundDataJob);
                }
                catch (Exception exception)
                {
                    // A failure to queue the job is logged, and the loop goes on to the next pass.
                    var logger = new NLogLoggerService();
                    logger.Error("Error getting data from an amplifier.", exception);
                }

                // The wait runs whether or not a job was queued, so a slow job is checked again
                // about every TimerInterval.
                mWaitEvent.WaitOne(TimerInterval, false);
            }
        }

        /// <summary>
        /// Generate amplifier data to be published.
        /// </summary>
        private void GenerateAndPublishAmpData()
        {
            // A quick exit that reads the count without the lock; at worst a new subscription
            // waits one more pass.
            if (mSubscribedAmps.Count == 0)
            {
                return;
            }

            // The subscriptions are copied under the lock, so Subscribe or Unsubscribe on another
            // thread can't change the list while slow pings and SNMP calls run over it.
            var list = new List<DeviceSubscription>();
            lock (mSyncLock)
            {
                list.AddRange(mSubscribedAmps);
            }

            // The amplifiers are handled one at a time on the dispatcher thread, and each ping can
            // take up to 50 ms, so the job runs longer as more amplifiers are subscribed.
            list.ForEach(GetAmplifierStatus);
        }

        /// <summary>
        /// Get the amplifier status by communicating to the device by SNMP.
        /// </summary>
        /// <param name="subscription">Subscription of the amplifier to query.</param>
        private void GetAmplifierStatus(DeviceSubscription subscription)
        {
            // Only subscriptions in the Online state are polled; SaveAmp creates its subscriptions
            // in that state.
            if (subscription.CurrentState != DeviceState.Online)
            {
                return;
            }

            if (IsOnline(subscription))
            {
                try
                {
                    var dss = IoC.Resolve<DeviceSnmpData>();
                    DeviceStatusInfo deviceStatusInfo;
                    bool error;
                    dss.GetStatusInformation(subscription.IPAddress, out deviceStatusInfo, out error);
                    // The status is written into the CDevice only when the SNMP read reports no
                    // error.
                    if (!error)
                        OnAmpStatusDataArrived(deviceStatusInfo);

                    // Example: the ping fails at time T, so RefreshTime becomes T+15s. If the
                    // amplifier answers again at T+20s, the global and DSP information are read
                    // again. If it answers at T+5s, only the status is polled until T+15s has
                    // passed.
                    if (subscription.RefreshValues && subscription.RefreshTime < DateTime.Now)
                    {

                        GlobalInfo cobraNetInfo;
                        dss.GetGlobalInformation(subscription.IPAddress, out cobraNetInfo, out error);
                        if (!error)
                            DeviceCollection.Single(x => x.IPAddress == subscription.IPAddress).SetCobraNetInformation(cobraNetInfo);

                        DeviceDspInfo dspInfo;
                        dss.GetDspInformation(subscription.IPAddress, out dspInfo, out error);
                        if (!error)
                            DeviceCollection.Single(x => x.IPAddress == subscription.IPAddress).SetDspInformation(dspInfo);

                        // The flag is cleared even if one of the two reads above failed, so that
                        // data is not requested again until the next outage.
                        subscription.RefreshValues = false;
                    }
                }
                catch (Exception exception)
                {
                    // Exceptions here, including Single finding no matching device or more than
                    // one, are logged, and polling goes on with the next amplifier.
                    var logger = new NLogLoggerService();
                    logger.Error("Error getting data from an amplifer.", exception);
                }
            }
            else
            {
                // Set only once per outage, so a series of failed pings doesn't keep pushing
                // RefreshTime forward.
                if (!subscription.RefreshValues)
                {
                    subscription.RefreshValues = true;
                    subscription.RefreshTime = DateTime.Now.AddSeconds(15);
                }
            }
        }

        private static bool IsOnline(DeviceSubscription subscription)
        {
            // A null address fails here without sending a ping.
            return ((subscription.IPAddress != null) && GetPingStatus(subscription.IPAddress) == IPStatus.Success);
        }

        protected virtual void OnAmpStatusDataArrived(DeviceStatusInfo statusInfo)
        {
            // Single throws if no device, or more than one, has the address; the caller's try
            // block logs that.
            DeviceCollection.Single(x => x.IPAddress == statusInfo.IPAddress).SetStatusInformation(statusInfo);
        }

        /// <summary>
        /// Subscribe this device service to the speaker.
        /// </summary>
        /// <param name="subscription"> The subscription that is going to be subscribed. </param>
        internal void Subscribe(DeviceSubscription subscription)
        {
            // Subscriptions are matched by MAC address, so a later one with the same MAC is
            // ignored, even if its IP address differs.
            lock (mSyncLock)
            {
                if (mSubscribedAmps.Any(x => x.MacAddress == subscription.MacAddress))
                {
                    return;
                }

                mSubscribedAmps.Add(subscription);
            }
        }

        /// <summary>
        /// Unsubscribes this device service from the speaker.
        /// </summary>
        /// <param name="subscription">The subscription that is going to be unsubscribed</param>
        internal void Unsubscribe(DeviceSubscription subscription)
        {
            lock (mSyncLock)
            {
                // Matches by MAC address rather than by instance, so any equal subscription
                // removes the stored one.
                mSubscribedAmps.RemoveAll(x => x.MacAddress == subscription.MacAddress);
            }
        }

        /// <summary>
        /// Get the ping status of the host.
        /// </summary>
        /// <param name="host">Host name/IP address</param>
        /// <returns>Ping information status.</returns>
        private static IPStatus GetPingStatus(string host)
        {
            // A null or empty host returns BadOption without a ping, and callers treat any status
            // other than Success as unreachable.
            if (string.IsNullOrEmpty(host))
            {
                return IPStatus.BadOption;
            }

            using (var ping = new Ping())
            {
                // A 50 ms timeout keeps each check short; Ping.Send throws PingException for
                // failures such as a name that can't be resolved, rather than returning a status.
                return ping.Send(host, 50).Status;
            }
        }

        public void ScanNetwork(UserMode currentUsermode)
        {
            var dss = IoC.Resolve<DeviceSnmpData>();
            var netDevices = mDiscovery.GetCobraNetDevices();
            LogDebug(string.Format("Found {0} Devices", netDevices.Count()));
            foreach (var netDevice in netDevices)
            {
                if (netDevice.IPAddress != "0.0.0.0")
                {
                    // The loop variable is copied into a local before the lambda uses it.
                    var netDeviceFound = netDevice;
                    // Known addresses are skipped before any ping, so a repeated scan only pings
                    // new devices.
                    if (!DeviceCollection.Any(x => x.IPAddress == netDeviceFound.IPAddress) && GetPingStatus(netDevice.IPAddress) == IPStatus.Success)
                    {
                        // Setup an amplifier instance
                        var device = new CDevice(currentUsermode)
                        {
                            MacAddress = netDevice.MacAddress,
                            IPAddress = netDevice.IPAddress
                        };

                        LogDebug(string.Format("Processing {0}", device.IPAddress));

                        //Query global information from the device.
                        GlobalInfo cobraNetInfo;
                        bool error;
                        dss.GetGlobalInformation(device.IPAddress, out cobraNetInfo, out error);
                        if (error)
                        {
                            LogDebug("Error getting global information");
                        }
                        else
                        {
                            // StartCommunication is called with the global information before
                            // IsCobraMoteDevice is read.
                            device.StartCommunication(cobraNetInfo);

                            if (!device.IsCobraMoteDevice)
                            {
                                LogDebug("This is not a CobraMote Device");
                                // Devices that aren't CobraMote devices are never added, so the
                                // next scan checks them again.
                                continue;
                            }

                            // The device gets the ID of the group whose MAC set holds its address,
                            // or the global group ID if no group holds it.
                            bool isInGroup = new GroupRepository().GetGroupList().Any(group => group.AmpMacAddressSet.Contains(device.MacAddress));

                            if (isInGroup)
                            {
                                device.GroupID = new GroupRepository().GetGroupList().Single(group => group.AmpMacAddressSet.Contains(device.MacAddress)).ID;
                            }
                            else
                            {
                                device.GroupID = GroupRepository.GlobalGroupID;
                            }

                            //Query the dsp information from the device.
                            try
                            {
                                DeviceDspInfo deviceDspInfo;
                                dss.GetDspInformation(device.IPAddress, out deviceDspInfo, out error);
                                if (!error)
                                {
                                    device.SetDspInformation(deviceDspInfo);

                                    // A device is only saved when its DSP read succeeds; one whose
                                    // read fails stays out of DeviceCollection and is tried again
                                    // on the next scan.
                                    SaveAmp(device);
                                }
                                else
                                {
                                    var errorMessage = $@"There was an error get the dsp information {error}";
                                    LogDebug(errorMessage);
                                }
                            }
                            catch (Exception exception)
                            {
                                // Exceptions from the DSP read or SaveAmp are logged and shown as
                                // status text, and the scan goes on to the next device.
                                string errorMessage = "There was a communication error with this amp: " + device.IPAddress;
                                var logger = new NLogLoggerService();
                                logger.Error(errorMessage, exception);
                                NotifyStatusText(errorMessage);
                            }
                            LogDebug("Done processing device.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs a message to a debug log on the users computer
        /// </summary>
        /// <param name="message">The message to log.</param>
        private static void LogDebug(string message)
        {
            // Each message is prefixed with the local time before it goes to the debug log.
            string timestampedMessage = $@"{DateTime.Now} - {message}";

            var logger = new NLogLoggerService();
            logger.Debug(timestampedMessage);
        }

        /// <summary>
        /// Saves the amp once it has been found and configured
        /// </summary>
        internal void SaveAmp(CDevice device)
        {
            // Adding the device first lets the polling lookups by IPAddress find it as soon as the
            // subscription below exists.
            DeviceCollection.Add(device);

            // Subscribes the device as Online, so the next polling job starts reading its status.
            Subscribe(new DeviceSubscription(device.IPAddress, device.MacAddress, DeviceState.Online));
            device.AmpStatusUpdate += OnAmpStatusUpdate;

            NotifyStatusText(string.Format("Amp '{0}' was saved.", device.LookupName));
        }

        private void OnAmpStatusUpdate(DeviceStatusData statusData)
        {
            // Hands each status update from a device to the notification service.
            mNotificationService.Process(statusData);
        }

        public List<string> GetAdapterList()
        {
            return mDiscovery.GetAdapterList();
        }

        public void ReInitializeCobraNetAdapters()
        {
            DiscoveryOptions options = GetDiscoveryOptions();

            // The old discovery service is disposed before it is replaced.
            if (mDiscovery != null)
            { mDiscovery.Dispose(); }

            mDiscovery = new DiscoveryService(options);
        }

        private static DiscoveryOptions GetDiscoveryOptions()
        {
            var settingsValues = new GlobalSettings();
            return new DiscoveryOptions(settingsValues);
        }

        public void ReadManufacturerValues(string ipAddress)
        {
            bool error = true;
            var dss = IoC.Resolve<DeviceSnmpData>();
            dss.GetManufacturerData(ipAddress, out error);
        }


        public bool SetSnmpIntValue(string ipAddress, string controlName, int iValue)
        {
            // The value starts as true (failure), so an unknown control name with no OID returns
            // true without an SNMP call.
            var error = true;

            var dConstants = IoC.Resolve<DeviceConstants>();
            var oidValue = dConstants.GetOidFrom(controlName);

            if (!string.IsNullOrEmpty(oidValue))
            {
                var dss = IoC.Resolve<DeviceSnmpData>();
                dss.SetSnmpInteger(ipAddress,
                    new SnmpSetRequest<int>(oidValue, iValue),
                    out error);
            }

            return error;
        }

        public bool SetSnmpIntValues(string ipAddress, CobraNetControls.CobraNetControlValues cnValues)
        {
            var error = true;

            IList<SnmpSetRequest<int>> setRequestInts = new List<SnmpSetRequest<int>>();
            var dConstants = IoC.Resolve<DeviceConstants>();
            foreach (var pair in cnValues.ControlValues)
            {
                // Control names with no OID are skipped. For example, with values for A and B
                // where only A has an OID, one request is sent.
                string oidValue = dConstants.GetOidFrom(pair.Key);

                if (!string.IsNullOrEmpty(oidValue))
                {
                    var setRequestTypeValue = new SnmpSetRequest<int>(oidValue,
                                                                      pair.Value);
                    setRequestInts.Add(setRequestTypeValue);
                }
            }

            var dss = IoC.Resolve<DeviceSnmpData>();
            // All the mapped values go to the device in a single call, and its error flag is
            // returned.
            dss.SetSnmpInteger(ipAddress, setRequestInts, out error);
            return error;
        }

        public bool SetSnmpStringValue(string ipAddress, string controlName, string sValue)
        {
            // Works like SetSnmpIntValue but writes a string: true on failure or unknown control
            // name, false on success.
            var error = true;

            var dConstants = IoC.Resolve<DeviceConstants>();
            var oidValue = dConstants.GetOidFrom(controlName);

            if (!string.IsNullOrEmpty(oidValue))
            {
                var dss = IoC.Resolve<DeviceSnmpData>();
                dss.SetSnmpString(ipAddress,
                    new SnmpSetRequest<string>(oidValue, sValue),
                    out error);
            }
            return error;
        }

        #endregion
    }
}
