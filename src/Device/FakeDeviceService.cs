/*
 * Stands in for the device service without touching the network. The SNMP setters report success
 * without sending anything, and the manufacturer-value and adapter calls do nothing or return an
 * empty list. ScanNetwork builds one device in the global group, starts it with fixed global info
 * and all-zero DSP values, and hands it to SaveAmp. SaveAmp adds the device to DeviceCollection,
 * records a subscription, routes the device's status updates to the notification service and
 * publishes a status-text event. GroupCollection is filled from the group repository during
 * construction, so that repository must be resolvable through IoC before an instance is created.
 */
using System;
using System.Collections.Generic;
using System.Net;
using CobraMote.CobraNetControls;
using System.Collections.ObjectModel;
using CobraMote.CobraMoteDevice;
using CobraMote.Model;
using CobraMote.Infrastructure;
using CobraMote.Events;
using System.Diagnostics;
using CobraMote.Notification;

namespace CobraMote.Device
{
    public class FakeDeviceService : IDeviceService, IPresenter
    {
        /// <summary>
        /// Receives the status updates of every device saved through SaveAmp, by way of
        /// OnAmpStatusUpdate.
        /// </summary>
        private readonly NotificationServiceModel mNotificationService;

        public ObservableCollection<CDevice> DeviceCollection { get; set; }
        public ObservableCollection<Group> GroupCollection { get; set; }
        public event Action Disposed;
        /// <summary>
        /// Holds one subscription per saved device; the code here only adds to it.
        /// </summary>
        private readonly List<DeviceSubscription> mSubscribedAmps = new List<DeviceSubscription>();

        public FakeDeviceService()
        {
            DeviceCollection = new ObservableCollection<CDevice>();
            GroupCollection = new ObservableCollection<Group>();
            // The repository's groups are copied into the collection once, here, in the order the
            // list returns them.
            IoC.Resolve<IGroupRepository>().GetGroupList().ForEach(groupToAdd => GroupCollection.Add(groupToAdd));

            mNotificationService = new NotificationServiceModel();
        }

        /// <summary>
        /// Each SNMP setter ignores its arguments and returns true, so callers always see a
        /// successful write.
        /// </summary>
        public bool SetSnmpIntValue(string ipAddress, string controlName, int iValue)
        {
            return true;
        }

        public bool SetSnmpStringValue(string ipAddress, string controlName, string sValue)
        {
            return true;
        }

        public bool SetSnmpIntValues(string IPAddress, CobraNetControlValues cobaNetControlValues)
        {
            return true;
        }

        /// <summary>
        /// Each call creates a new device with the same MAC and IP address, so repeated scans add
        /// duplicate entries to DeviceCollection and to the subscription list.
        /// </summary>
        public void ScanNetwork(UserMode currentUsermode)
        {
            var device = new CDevice(currentUsermode)
            {
                MacAddress = "000000000000",
                IPAddress = "0.0.0.0",
                AmpState = DeviceState.Online,
                GroupID = GroupRepository.GlobalGroupID
            };

            var globalInfo = new GlobalInfo
            {
                Location = "Fake Location",
                Name = "SP3",

                ReceiverActive = 0,
                ReceiverBundle = 0,
                TransmitterActive = 0,
                TransmitterBundle = 0
            };

            var dspInfo = new DeviceDspInfo
            {
                AmplifierOutput1_Out = 0,
                AmplifierOutput2_Out = 0,
                AmplifierOutput3_Out = 0,
                CobraNetOutput1_Out = 0,
                CobraNetOutput2_Out = 0,
                CobraNetOutput3_Out = 0,
                CobraNetOutput4_Out = 0,
                CobraNetOutput5_Out = 0,
                CobraNetOutput6_Out = 0,
                CobraNetOutput7_Out = 0,
                CobraNetOutput8_Out = 0,
                Compressor_Attack =0,
                Compressor_Bypass =0,
                Compressor_Ratio =0,
                Compressor_Reduction =0,
                Compressor_Region =0,
                Compressor_Release =0,
                Compressor_SoftKnee =0,
                Compressor_Threshold =0,
                Delay_Delay1 =0,
                DspGain_Clip =0,
                DspGain_Gain =0,
                DspOutput_Out =0,
                HighShelf_Amplitude =0,
                HighShelf_Gain =0,
                LowShelf_Amplitude =0,
                LowShelf_Gain =0,
                Monitor_Read =0,
                ParametricEQ1_Amplitude =0,
                ParametricEQ1_Bandwidth =0,
                ParametricEQ1_Clip =0,
                ParametricEQ1_Gain =0,
                ParametricEQ2_Amplitude =0,
                ParametricEQ2_Bandwidth =0,
                ParametricEQ2_Clip =0,
                ParametricEQ2_Gain =0,
                ParametricEQ3_Amplitude =0,
                ParametricEQ3_Bandwidth =0,
                ParametricEQ3_Clip =0,
                ParametricEQ3_Gain =0,
                ParametricEQ4_Amplitude =0,
                ParametricEQ4_Bandwidth =0,
                ParametricEQ4_Clip =0,
                ParametricEQ4_Gain =0,
                ParametricEQ5_Amplitude =0,
                ParametricEQ5_Bandwidth =0,
                ParametricEQ5_Clip =0,
                ParametricEQ5_Gain =0,
                ParametricEQ6_Amplitude =0,
                ParametricEQ6_Bandwidth =0,
                ParametricEQ6_Clip =0,
                ParametricEQ6_Gain =0,
                ParametricEQ7_Amplitude =0,
                ParametricEQ7_Bandwidth =0,
                ParametricEQ7_Clip =0,
                ParametricEQ7_Gain =0,
                ParametricEQ8_Amplitude =0,
                ParametricEQ8_Bandwidth =0,
                ParametricEQ8_Clip =0,
                ParametricEQ8_Gain =0,
                PinkNoise_Gain =0,
                SineWave_Gain =0,
                SineWave_Omega =0,
                XlrGain_Clip =0,
                XlrGain_Gain =0,
                XlrOutput_Out =0
            };
            device.StartCommunication(globalInfo);
            device.SetDspInformation(dspInfo);

            // Saving comes last, so the device enters DeviceCollection only after its global and
            // DSP information have been set.
            SaveAmp(device);
        }

        internal void SaveAmp(CDevice device)
        {
            DeviceCollection.Add(device);
            // The subscription copies the IP and MAC at save time and is marked Online whatever
            // the device's own AmpState is.
            Subscribe(new DeviceSubscription(device.IPAddress, device.MacAddress, DeviceState.Online));
            // The handler is attached after the device is added to the collection; nothing in this
            // class detaches it.
            device.AmpStatusUpdate += OnAmpStatusUpdate;

            // The message names the device by its LookupName rather than by its address.
            NotifyStatusText(string.Format("Amp '{0}' was saved.", device.LookupName));
        }

        internal void Subscribe(DeviceSubscription subscription)
        {
            mSubscribedAmps.Add(subscription);
        }

        private void OnAmpStatusUpdate(DeviceStatusData statusData)
        {
            mNotificationService.Process(statusData);
        }

        public void NotifyStatusText(string message)
        {
            // Publishes through EventPublisher with this service as the sender.
            EventPublisher.Publish(new StatusTextEvent(message), this);
        }

        /// <summary>
        /// Reads nothing; the IP address is ignored.
        /// </summary>
        public void ReadManufacturerValues(string ipAddress)
        {

        }

        public List<string> GetAdapterList()
        {
            // Returns a new empty list on every call, so no adapters are ever offered.
            return new List<string>();
        }

        public void ReInitializeCobraNetAdapters()
        {
        }
    }
}
