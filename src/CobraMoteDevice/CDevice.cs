/*
 * Models one networked amplifier as a dictionary of named DSP controls that are built by
 * StartCommunication and then driven by three flows. Device readings arrive through
 * SetDspInformation and SetStatusInformation, and these are applied only while AmpState is Online.
 * Presets and snapshots travel as XML: GetPreset serializes a fixed list of controls, and
 * LoadPreset or LoadSnapshot parse dsp_element entries back onto the controls. Both XML paths move
 * AmpState away from Online for their duration, so device updates that arrive meanwhile are
 * dropped. Manufacturer mode adds extra controls and status handling.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using CobraMote.AmpControls;
using CobraMote.CobraNetControls;
using CobraMote.Device;
using CobraMote.Infrastructure;
using CobraMote.Model;

namespace CobraMote.CobraMoteDevice
{
    public class CDevice : DeviceBase, IEquatable<CDevice>
    {
        #region Fields

        /// <summary>
        /// Pause after each preset element while loading. The first wait returns at once because
        /// mWait starts signaled, and nothing in this class sets it again, so each later wait runs
        /// the full 5 ms.
        /// </summary>
        private const int SnapshotWaitTime = 5; // milliseconds

        /// <summary>
        /// Thread synchronization
        /// </summary>
        private readonly object mSyncLock = new object();

        /// <summary>
        /// Used only as a timed sleep in the load loops. The true initial state lets the first
        /// element pass without delay, because the first WaitOne consumes the signal.
        /// </summary>
        private readonly AutoResetEvent mWait = new AutoResetEvent(true);

        #endregion // Fields

        /// <summary>
        /// This address is handed to every control when it is created. It must hold the real
        /// address before StartCommunication, because changing it later is not passed on to
        /// existing controls by the code here.
        /// </summary>
        private string mIpAddress = "0.0.0.0";

        /// <summary>
        /// Fixed at construction. It decides whether the manufacturer controls are created and
        /// whether their status is updated.
        /// </summary>
        private readonly UserMode mCurrentUserMode;

        /// <summary>
        /// Created fresh for each instance and the only field Equals compares. Two objects for the
        /// same amplifier are unequal unless they are the same instance.
        /// </summary>
        private readonly Guid mID;

        /// <summary>
        /// Kept as bare hex digits. With this default, MacAddress reads "00:00:00:00:00:00" until a
        /// real value is set.
        /// </summary>
        private string mMacAddress = "000000000000";

        private DeviceModel mDeviceModel;

        private Guid mGroupID;

        /// <summary>
        /// Holds every control under its lookup key. The key is usually the control's name, but
        /// delay controls are keyed by their alternate name. The dictionary is empty until
        /// StartCommunication runs InitializeControls.
        /// </summary>
        public ConcurrentDictionary<string, DspControlBase> DspControls = new ConcurrentDictionary<string, DspControlBase>();

        public CDevice(UserMode userMode)
        {
            mCurrentUserMode = userMode;
            mID = Guid.NewGuid();
        }

        // Indexers
        public DspControlBase this[string dspControlName]
        {
            // Throws KeyNotFoundException for a name that has not been created, for example a
            // manufacturer-only control in another user mode.
            get { return DspControls[dspControlName]; }
        }

        #region Properties

        public Guid ID
        {
            get { return mID; }
        }

        public virtual DeviceState AmpState { get; set; }

        public virtual Guid GroupID
        {
            // Setting this raises a property change through SignalProperty.
            get { return mGroupID; }
            set
            {
                mGroupID = value;
                SignalProperty("GroupID");
            }
        }

        public virtual string IPAddress
        {
            get { return mIpAddress; }
            set
            {
                mIpAddress = value;
                SignalProperty("IPAddress");
            }
        }

        /// <summary>
        /// Combines the formatted MAC with the GlobalCobraNet control's name, for example
        /// "00:11:22:AA:BB:CC SP1". The control is first created in StartCommunication, so calling
        /// this earlier throws, and so does ToString.
        /// </summary>
        public virtual string LookupName
        {
            get
            {
                return string.Format("{0} {1}", FormatMacAddress(mMacAddress.ToUpperInvariant()),
                                     GetControl<CobraNetControl>("GlobalCobraNet").Name);
            }
        }

        public virtual string MacAddress
        {
            // The setter expects the bare 12-digit form. A value that already contains colons
            // would be cut into pairs at the wrong positions, and a value shorter than 12
            // characters throws.
            get { return FormatMacAddress(mMacAddress.ToUpperInvariant()); }
            set
            {
                mMacAddress = value;
                SignalProperty("MacAddress");
            }
        }

        public virtual bool IsCobraMoteDevice
        {
            // mDeviceModel only changes in SetAmpDeviceModel, so this reflects the name last
            // reported through SetCobraNetInformation.
            get { return mDeviceModel != DeviceModel.Generic; }
        }

        /// <summary>
        /// Resolved from the IoC container in StartCommunication and null before that.
        /// </summary>
        public IDeviceService DataServices { get; private set; }

        public virtual DeviceModel DeviceModel
        {
            get { return mDeviceModel; }
        }

        public bool Equals(CDevice other)
        {
            // Identity comes from the per-instance GUID, not from the IP or MAC address.
            return other.ID == ID;
        }

        public override bool Equals(object obj)
        {
            var casted = obj as CDevice;
            // Any non-CDevice object, including null, compares unequal.
            return casted != null && casted.ID == ID;
        }

        #endregion // Properties

        #region Public Methods

        public void SetDspInformation(DeviceDspInfo dspInfo)
        {
            // Readings are ignored before StartCommunication and while a preset is being loaded or
            // saved. This keeps device traffic from overwriting values that are being applied or
            // captured.
            if (AmpState != DeviceState.Online)
                return;

            // DSP Router Values
            GetControl<RouterControl>("DspOutput").SetControlValues(dspInfo.DspOutput_Out);
            // Each control is fetched by key, so every name here must have been created in
            // InitializeControls, or the indexer throws.
            GetControl<RouterControl>("AmplifierOutput1").SetControlValues(dspInfo.AmplifierOutput1_Out);
            GetControl<RouterControl>("AmplifierOutput2").SetControlValues(dspInfo.AmplifierOutput2_Out);
            GetControl<RouterControl>("AmplifierOutput3").SetControlValues(dspInfo.AmplifierOutput3_Out);
            GetControl<RouterControl>("XlrOutput").SetControlValues(dspInfo.XlrOutput_Out);
            // The Monitor GPIO control is updated from both this method and SetStatusInformation,
            // each time with Monitor_Read.
            GetControl<GpioControl>("Monitor").SetControlValues(dspInfo.Monitor_Read);
            GetControl<RouterControl>("CobraNetOutput1").SetControlValues(dspInfo.CobraNetOutput1_Out);
            GetControl<RouterControl>("CobraNetOutput2").SetControlValues(dspInfo.CobraNetOutput2_Out);
            GetControl<RouterControl>("CobraNetOutput3").SetControlValues(dspInfo.CobraNetOutput3_Out);
            GetControl<RouterControl>("CobraNetOutput4").SetControlValues(dspInfo.CobraNetOutput4_Out);
            GetControl<RouterControl>("CobraNetOutput5").SetControlValues(dspInfo.CobraNetOutput5_Out);
            GetControl<RouterControl>("CobraNetOutput6").SetControlValues(dspInfo.CobraNetOutput6_Out);
            GetControl<RouterControl>("CobraNetOutput7").SetControlValues(dspInfo.CobraNetOutput7_Out);
            GetControl<RouterControl>("CobraNetOutput8").SetControlValues(dspInfo.CobraNetOutput8_Out);

            // DSP Element Values
            GetControl<GainControl>("DspGain").SetControlValues(dspInfo.DspGain_Gain, dspInfo.DspGain_Clip);
            GetControl<GainControl>("XlrGain").SetControlValues(dspInfo.XlrGain_Gain, dspInfo.XlrGain_Clip);
            // Some DSP blocks take several values in a single call, so their settings arrive
            // together rather than one field at a time.
            GetControl<SineWaveControl>("SineWave").SetControlValues(dspInfo.SineWave_Omega, dspInfo.SineWave_Gain);
            GetControl<PinkNoiseControl>("PinkNoise").SetControlValues(dspInfo.PinkNoise_Gain);
            GetControl<ShelfControl>("LowShelf").SetControlValues(dspInfo.LowShelf_Amplitude, dspInfo.LowShelf_Gain);
            GetControl<ShelfControl>("HighShelf").SetControlValues(dspInfo.HighShelf_Amplitude, dspInfo.HighShelf_Gain);
            GetControl<DelayControl>("Delay").SetControlValues(dspInfo.Delay_Delay1);
            // The compressor receives its settings together with Reduction and Region, which
            // SetStatusInformation also refreshes on their own.
            GetControl<CompressorControl>("Compressor").SetControlValues(dspInfo.Compressor_Attack, dspInfo.Compressor_Ratio, dspInfo.Compressor_Reduction, dspInfo.Compressor_Release, dspInfo.Compressor_SoftKnee, dspInfo.Compressor_Threshold, dspInfo.Compressor_Region, dspInfo.Compressor_Bypass);
            GetControl<ParametricControl>("ParametricEQ1").SetControlValues(dspInfo.ParametricEQ1_Amplitude, dspInfo.ParametricEQ1_Gain, dspInfo.ParametricEQ1_Bandwidth, dspInfo.ParametricEQ1_Clip);
            GetControl<ParametricControl>("ParametricEQ2").SetControlValues(dspInfo.ParametricEQ2_Amplitude, dspInfo.ParametricEQ2_Gain, dspInfo.ParametricEQ2_Bandwidth, dspInfo.ParametricEQ2_Clip);
            GetControl<ParametricControl>("ParametricEQ3").SetControlValues(dspInfo.ParametricEQ3_Amplitude, dspInfo.ParametricEQ3_Gain, dspInfo.ParametricEQ3_Bandwidth, dspInfo.ParametricEQ3_Clip);
            GetControl<ParametricControl>("ParametricEQ4").SetControlValues(dspInfo.ParametricEQ4_Amplitude, dspInfo.ParametricEQ4_Gain, dspInfo.ParametricEQ4_Bandwidth, dspInfo.ParametricEQ4_Clip);
            GetControl<ParametricControl>("ParametricEQ5").SetControlValues(dspInfo.ParametricEQ5_Amplitude, dspInfo.ParametricEQ5_Gain, dspInfo.ParametricEQ5_Bandwidth, dspInfo.ParametricEQ5_Clip);
            GetControl<ParametricControl>("ParametricEQ6").SetControlValues(dspInfo.ParametricEQ6_Amplitude, dspInfo.ParametricEQ6_Gain, dspInfo.ParametricEQ6_Bandwidth, dspInfo.ParametricEQ6_Clip);
            GetControl<ParametricControl>("ParametricEQ7").SetControlValues(dspInfo.ParametricEQ7_Amplitude, dspInfo.ParametricEQ7_Gain, dspInfo.ParametricEQ7_Bandwidth, dspInfo.ParametricEQ7_Clip);
            GetControl<ParametricControl>("ParametricEQ8").SetControlValues(dspInfo.ParametricEQ8_Amplitude, dspInfo.ParametricEQ8_Gain, dspInfo.ParametricEQ8_Bandwidth, dspInfo.ParametricEQ8_Clip);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public XElement GetPreset()
        {
            // The original state is saved so the finally block can restore it even if serializing
            // a control throws.
            var originalState = AmpState;
            // Any state other than Online makes both Set*Information methods return early, so the
            // controls cannot change while they are being read.
            AmpState = DeviceState.PresetSave;

            try
            {
                // Only the listed controls are saved. Meters, GlobalCobraNet and the
                // manufacturer-only controls are left out, and each child element comes from that
                // control's GetControlPreset.
                return new XElement("dsp_elements",
                    GetPreset("Monitor"),
                    GetPreset("DspOutput"),
                    GetPreset("DspGain"),
                    GetPreset("XlrGain"),
                    GetPreset("AmplifierOutput1"),
                    GetPreset("AmplifierOutput2"),
                    GetPreset("AmplifierOutput3"),
                    GetPreset("XlrOutput"),
                    GetPreset("CobraNetOutput1"),
                    GetPreset("CobraNetOutput2"),
                    GetPreset("CobraNetOutput3"),
                    GetPreset("CobraNetOutput4"),
                    GetPreset("CobraNetOutput5"),
                    GetPreset("CobraNetOutput6"),
                    GetPreset("CobraNetOutput7"),
                    GetPreset("CobraNetOutput8"),
                    GetPreset("SineWave"),
                    GetPreset("PinkNoise"),
                    GetPreset("LowShelf"),
                    GetPreset("HighShelf"),
                    GetPreset("Delay"),
                    GetPreset("Compressor"),
                    GetPreset("ParametricEQ1"),
                    GetPreset("ParametricEQ2"),
                    GetPreset("ParametricEQ3"),
                    GetPreset("ParametricEQ4"),
                    GetPreset("ParametricEQ5"),
                    GetPreset("ParametricEQ6"),
                    GetPreset("ParametricEQ7"),
                    GetPreset("ParametricEQ8")
               );
            }
            finally
            {
                AmpState = originalState;
            }
        }

        public void SetStatusInformation(DeviceStatusInfo statusInfo)
        {
            // The same Online guard as SetDspInformation.
            if (AmpState != DeviceState.Online)
                return;

            // The meters are updated first because the Monitor calls below read the Level that
            // each meter holds after this update.
            GetControl<MeterControl>("InputMeter").SetControlValues(statusInfo.InputMeter_Level);
            GetControl<MeterControl>("MuxMeter").SetControlValues(statusInfo.MuxMeter_Level);
            GetControl<MeterControl>("LowMeter").SetControlValues(statusInfo.LowMeter_Level);
            GetControl<MeterControl>("MidMeter").SetControlValues(statusInfo.MidMeter_Level);
            GetControl<MeterControl>("HighMeter").SetControlValues(statusInfo.HighMeter_Level);
            GetControl<MeterControl>("XlrMeter").SetControlValues(statusInfo.XlrMeter_Level);

            MeterControl muxMeter = GetControl<MeterControl>("MuxMeter");
            MeterControl lowMeter = GetControl<MeterControl>("LowMeter");
            MeterControl midMeter = GetControl<MeterControl>("MidMeter");
            MeterControl highMeter = GetControl<MeterControl>("HighMeter");

            // Passes the mux level and the low, mid and high levels on to the GPIO Monitor
            // control.
            GetControl<GpioControl>("Monitor").SetMeterValue(muxMeter.Level);
            GetControl<GpioControl>("Monitor").SetOutputValues(lowMeter.Level, midMeter.Level, highMeter.Level);
            GetControl<GpioControl>("Monitor").SetControlValues(statusInfo.Monitor_Read);
            GetControl<CompressorControl>("Compressor").SetControlStatus(statusInfo.Compressor_Reduction, statusInfo.Compressor_Region);
            // Reports the transmitter and receiver activity flags to the CobraNet control.
            GetControl<CobraNetControl>("GlobalCobraNet").SetControlStatus(statusInfo.TransmitterActive, statusInfo.ReceiverActive);

            // Only clip flags and compressor reduction and region are refreshed here. The control
            // settings themselves come through SetDspInformation.
            GetControl<GainControl>("DspGain").SetControlStatus(statusInfo.DspGain_Clip);
            GetControl<ParametricControl>("ParametricEQ1").SetControlStatus(statusInfo.ParametricEQ1_Clip);
            GetControl<ParametricControl>("ParametricEQ2").SetControlStatus(statusInfo.ParametricEQ2_Clip);
            GetControl<ParametricControl>("ParametricEQ3").SetControlStatus(statusInfo.ParametricEQ3_Clip);
            GetControl<ParametricControl>("ParametricEQ4").SetControlStatus(statusInfo.ParametricEQ4_Clip);
            GetControl<ParametricControl>("ParametricEQ5").SetControlStatus(statusInfo.ParametricEQ5_Clip);
            GetControl<ParametricControl>("ParametricEQ6").SetControlStatus(statusInfo.ParametricEQ6_Clip);
            GetControl<ParametricControl>("ParametricEQ7").SetControlStatus(statusInfo.ParametricEQ7_Clip);
            GetControl<ParametricControl>("ParametricEQ8").SetControlStatus(statusInfo.ParametricEQ8_Clip);
            GetControl<ShelfControl>("LowShelf").SetControlStatus(statusInfo.LowShelf_Clip);
            GetControl<ShelfControl>("HighShelf").SetControlStatus(statusInfo.HighShelf_Clip);
            GetControl<DelayControl>("Delay").SetControlStatus(statusInfo.Delay_Clip1);

            // Runs last, and does nothing outside Manufacturer mode.
            SetManufacturerControlStatus(statusInfo);
        }

        private void SetManufacturerControlStatus(DeviceStatusInfo status)
        {
            // The C1, C2, C3 and Exit compressors exist only in Manufacturer mode, so this check
            // prevents a KeyNotFoundException in other modes.
            if (mCurrentUserMode == UserMode.Manufacturer)
            {
                GetControl<CompressorControl>("C1Compressor").SetControlStatus(status.C1Compressor_Reduction, status.C1Compressor_Region);
                GetControl<CompressorControl>("C2Compressor").SetControlStatus(status.C2Compressor_Reduction, status.C2Compressor_Region);
                GetControl<CompressorControl>("C3Compressor").SetControlStatus(status.C3Compressor_Reduction, status.C3Compressor_Region);
                GetControl<CompressorControl>("ExitCompressor").SetControlStatus(status.ExitCompressor_Reduction, status.ExitCompressor_Region);
            }
        }

        /// <summary>
        /// Event declaration: Event that is triggered when amplifier has a new status update.
        /// </summary>
        private event Action<DeviceStatusData> mAmpStatusUpdate;

        /// <summary>
        /// The explicit add and remove accessors change the private delegate under mSyncLock, so
        /// concurrent subscribe and unsubscribe calls do not lose handlers.
        /// </summary>
        public event Action<DeviceStatusData> AmpStatusUpdate
        {
            add
            {
                lock (mSyncLock)
                {
                    mAmpStatusUpdate += value;
                }
            }
            remove
            {
                lock (mSyncLock)
                {
                    mAmpStatusUpdate -= value;
                }
            }
        }

        protected virtual void OnAmpStatusUpdate(DeviceStatusData statusData)
        {
            // Set Event off
            Action<DeviceStatusData> d = mAmpStatusUpdate;
            // Reading the delegate into a local first means a handler removed on another thread
            // after the null check cannot cause a null call. Handlers run synchronously on the
            // caller's thread.
            if (d != null) d(statusData);
        }

        /// <summary>
        /// Internal entry point that other parts of the assembly use to raise AmpStatusUpdate.
        /// </summary>
        internal void SendStatusUpdate(DeviceStatusData statusData)
        {
            OnAmpStatusUpdate(statusData);
        }

        public void StartCommunication(GlobalInfo globalInfo)
        {
            // The service is resolved before the controls exist.
            DataServices = IoC.Resolve<IDeviceService>();

            // Must run before the controls are used, because every lookup by name depends on the
            // dictionary that this call fills. In Manufacturer mode it also reads manufacturer
            // values while the state is not yet Online. TryAdd keeps existing entries, so a second
            // call leaves the first set of controls in place.
            InitializeControls();

            // From this point, SetDspInformation and SetStatusInformation apply incoming readings.
            AmpState = DeviceState.Online;

            // Sets the CobraNet values and derives DeviceModel from the reported name, so
            // LookupName and IsCobraMoteDevice are meaningful only after this call.
            SetCobraNetInformation(globalInfo);
        }

        public override string ToString()
        {
            // Throws if called before StartCommunication has created GlobalCobraNet.
            return LookupName;
        }

        #endregion //Public Methods

        #region Internal Methods

        internal void LoadPreset(XDocument xDocument)
        {
            var original = AmpState;
            // PresetLoad stops device readings from overwriting the values being loaded, and the
            // finally block restores the previous state even if parsing fails.
            AmpState = DeviceState.PresetLoad;
            try
            {
                // Expects the shape cobramote_preset/dsp_elements/dsp_element. A missing level
                // makes Element return null and the next call throws.
                var entries = xDocument.Element("cobramote_preset").Element("dsp_elements").Elements("dsp_element");

                ForEach(entries, element =>
                                     {
                                         ProcessPreset(element);
                                         // Each element is applied in document order and then
                                         // followed by a short pause. See SnapshotWaitTime for the
                                         // timing.
                                         mWait.WaitOne(SnapshotWaitTime);
                                     });
            }
            finally
            {
                AmpState = original; 
            }
        }

        /// <summary>
        /// Same as LoadPreset, except the caller passes an element that directly contains
        /// dsp_elements instead of a whole document.
        /// </summary>
        internal void LoadSnapshot(XElement xElement)
        {
            var original = AmpState;
            AmpState = DeviceState.PresetLoad;
            try
            {
                var entries = xElement.Element("dsp_elements").Elements("dsp_element");

                ForEach(entries, element =>
                {
                    ProcessPreset(element);
                    mWait.WaitOne(SnapshotWaitTime);
                });
            }
            finally
            {
                AmpState = original;
            }
        }

        #endregion //Internal Methods

        #region Private Methods

        private static string FormatMacAddress(string s)
        {
            // The string arguments are copied as they stand, two characters per group, for example
            // "001122AABBCC" becomes "00:11:22:AA:BB:CC". Input shorter than 12 characters throws
            // ArgumentOutOfRangeException.
            return string.Format("{0:X2}:{1:X2}:{2:X2}:{3:X2}:{4:X2}:{5:X2}", s.Substring(0, 2), s.Substring(2, 2),
                                    s.Substring(4, 2), s.Substring(6, 2), s.Substring(8, 2), s.Substring(10, 2));
        }

        /// <summary>
        /// Public even though it sits among the private helpers. It requires the GlobalCobraNet
        /// control to exist, so it is only valid after InitializeControls.
        /// </summary>
        public void SetCobraNetInformation(GlobalInfo globalInfo)
        {
            GetControl<CobraNetControl>("GlobalCobraNet").SetControlValues(globalInfo);

            SetAmpDeviceModel();
        }

        private void SetAmpDeviceModel()
        {
            // The match ignores case, for example "sp2l" maps to SP2L. Any other name, including
            // an empty one, falls to Generic, which makes IsCobraMoteDevice false.
            switch (GetControl<CobraNetControl>("GlobalCobraNet").Name.ToUpperInvariant())
            {
                case "SP1":
                    mDeviceModel = DeviceModel.SP1;
                    break;
                case "SP2L":
                    mDeviceModel = DeviceModel.SP2L;
                    break;
                case "SP2H":
                    mDeviceModel = DeviceModel.SP2H;
                    break;
                case "SP3":
                    mDeviceModel = DeviceModel.SP3;
                    break;
                default:
                    mDeviceModel = DeviceModel.Generic;
                    break;
            }
        }

        private void ProcessPreset(XElement xElement)
        {
            // A missing title gives null, which matches no case, so that element is skipped, as
            // are elements with unrecognized titles.
            var elementName = GetAttributeStringFrom(xElement, @"title");

            switch (elementName)
            {
                case "Monitor":
                    // Each property assignment is applied to the control right away, one value at
                    // a time.
                    GetControl<GpioControl>("Monitor").StandbyChannel1 = GetBoolFrom(xElement, @"channel1Standby");
                    GetControl<GpioControl>("Monitor").StandbyChannel2 = GetBoolFrom(xElement, @"channel2Standby");
                    GetControl<GpioControl>("Monitor").StandbyChannel3 = GetBoolFrom(xElement, @"channel3Standby");
                    GetControl<GpioControl>("Monitor").ProgramSelect = GetBoolFrom(xElement, @"programSelect");
                    break;
                case "DspOutput":
                    GetControl<RouterControl>("DspOutput").Output = GetIntFrom(xElement, @"output");
                    break;
                case "DspGain":
                    GetControl<GainControl>("DspGain").Gain = GetDoubleFrom(xElement, @"gain");
                    break;
                case "XlrGain":
                    GetControl<GainControl>("XlrGain").Gain = GetDoubleFrom(xElement, @"gain");
                    break;
                case "AmplifierOutput1":
                    GetControl<RouterControl>("AmplifierOutput1").Output = GetIntFrom(xElement, @"output");
                    break;
                case "AmplifierOutput2":
                    GetControl<RouterControl>("AmplifierOutput2").Output = GetIntFrom(xElement, @"output");
                    break;
                case "AmplifierOutput3":
                    GetControl<RouterControl>("AmplifierOutput3").Output = GetIntFrom(xElement, @"output");
                    break;
                case "XlrOutput":
                    GetControl<RouterControl>("XlrOutput").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput1":
                    GetControl<RouterControl>("CobraNetOutput1").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput2":
                    GetControl<RouterControl>("CobraNetOutput2").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput3":
                    GetControl<RouterControl>("CobraNetOutput3").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput4":
                    GetControl<RouterControl>("CobraNetOutput4").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput5":
                    GetControl<RouterControl>("CobraNetOutput5").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput6":
                    GetControl<RouterControl>("CobraNetOutput6").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput7":
                    GetControl<RouterControl>("CobraNetOutput7").Output = GetIntFrom(xElement, @"output");
                    break;
                case "CobraNetOutput8":
                    GetControl<RouterControl>("CobraNetOutput8").Output = GetIntFrom(xElement, @"output");
                    break;
                case "SineWave":
                    // The XML field "frequency" is written to Omega here, and to Amplitude in the
                    // shelf and parametric cases below.
                    GetControl<SineWaveControl>("SineWave").Omega = GetDoubleFrom(xElement, @"frequency");
                    GetControl<SineWaveControl>("SineWave").Gain = GetDoubleFrom(xElement, @"gain");
                    break;
                case "PinkNoise":
                    GetControl<PinkNoiseControl>("PinkNoise").Gain = GetDoubleFrom(xElement, @"gain");
                    break;
                case "LowShelf":
                    GetControl<ShelfControl>("LowShelf").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ShelfControl>("LowShelf").Gain = GetDoubleFrom(xElement, @"gain");
                    break;
                case "HighShelf":
                    GetControl<ShelfControl>("HighShelf").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ShelfControl>("HighShelf").Gain = GetDoubleFrom(xElement, @"gain");
                    break;
                case "Delay":
                    GetControl<DelayControl>("Delay").Delay = GetDoubleFrom(xElement, @"delay");
                    break;
                // Only the settable compressor fields are restored. Reduction and region are
                // status values, so they are not read from presets.
                case "Compressor":
                    GetControl<CompressorControl>("Compressor").Attack = GetDoubleFrom(xElement, @"attack");
                    GetControl<CompressorControl>("Compressor").Ratio = GetDoubleFrom(xElement, @"ratio");
                    GetControl<CompressorControl>("Compressor").Release = GetDoubleFrom(xElement, @"release");
                    GetControl<CompressorControl>("Compressor").SoftKnee = GetDoubleFrom(xElement, @"softknee");
                    GetControl<CompressorControl>("Compressor").Threshold = GetDoubleFrom(xElement, @"threshold");
                    GetControl<CompressorControl>("Compressor").Bypass = GetBoolFrom(xElement, @"bypass");
                    break;
                case "ParametricEQ1":
                    GetControl<ParametricControl>("ParametricEQ1").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ1").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ1").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
                case "ParametricEQ2":
                    GetControl<ParametricControl>("ParametricEQ2").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ2").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ2").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
                case "ParametricEQ3":
                    GetControl<ParametricControl>("ParametricEQ3").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ3").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ3").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
                case "ParametricEQ4":
                    GetControl<ParametricControl>("ParametricEQ4").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ4").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ4").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
                case "ParametricEQ5":
                    GetControl<ParametricControl>("ParametricEQ5").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ5").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ5").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
                case "ParametricEQ6":
                    GetControl<ParametricControl>("ParametricEQ6").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ6").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ6").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
                case "ParametricEQ7":
                    GetControl<ParametricControl>("ParametricEQ7").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ7").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ7").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
                case "ParametricEQ8":
                    GetControl<ParametricControl>("ParametricEQ8").Amplitude = GetDoubleFrom(xElement, @"frequency");
                    GetControl<ParametricControl>("ParametricEQ8").Gain = GetDoubleFrom(xElement, @"gain");
                    GetControl<ParametricControl>("ParametricEQ8").BandWidth = GetDoubleFrom(xElement, @"bandwidth");
                    break;
            }
        }

        /// <summary>
        /// Lookups everywhere in the class rely on these exact key strings. Renaming a key here
        /// means changing every GetControl call, the GetPreset list and the ProcessPreset cases
        /// too.
        /// </summary>
        private void InitializeControls()
        {
            CreateCobraNetControl(@"GlobalCobraNet");
            CreateMeterControl(@"InputMeter");
            CreateMeterControl(@"MuxMeter");
            CreateMeterControl(@"LowMeter");
            CreateMeterControl(@"MidMeter");
            CreateMeterControl(@"HighMeter");
            CreateMeterControl(@"XlrMeter");
            CreateRouterControl(@"DspOutput");
            CreateRouterControl(@"AmplifierOutput1");
            CreateRouterControl(@"AmplifierOutput2");
            CreateRouterControl(@"AmplifierOutput3");
            CreateRouterControl(@"XlrOutput");
            CreateRouterControl(@"CobraNetOutput1");
            CreateRouterControl(@"CobraNetOutput2");
            CreateRouterControl(@"CobraNetOutput3");
            CreateRouterControl(@"CobraNetOutput4");
            CreateRouterControl(@"CobraNetOutput5");
            CreateRouterControl(@"CobraNetOutput6");
            CreateRouterControl(@"CobraNetOutput7");
            CreateRouterControl(@"CobraNetOutput8");
            CreateGainControl(@"DspGain");
            CreateGainControl(@"XlrGain");
            CreateSineWaveControl(@"SineWave");
            CreatePinkNoiseControl(@"PinkNoise");
            CreateShelfControl(@"LowShelf", true);
            CreateShelfControl(@"HighShelf", false);
            // Main delay, keyed and named "Delay", with a maximum delay of 65 and tap 1.
            CreateDelayControl(@"Delay", @"Delay", 65f, 1);
            CreateCompressorControl(@"Compressor");
            CreateParametricControl(@"ParametricEQ1");
            CreateParametricControl(@"ParametricEQ2");
            CreateParametricControl(@"ParametricEQ3");
            CreateParametricControl(@"ParametricEQ4");
            CreateParametricControl(@"ParametricEQ5");
            CreateParametricControl(@"ParametricEQ6");
            CreateParametricControl(@"ParametricEQ7");
            CreateParametricControl(@"ParametricEQ8");
            CreateGpioControl(@"Monitor");

            // The manufacturer controls are created only in this mode, which is why the other
            // methods that use them check the mode first.
            if (mCurrentUserMode == UserMode.Manufacturer)
            {
                CreateManufacturerControls();
            }
        }

        private void CreateManufacturerControls()
        {
            // Three taps of a single "EntryDelay" control name, stored under separate keys
            // EntryDelay1 to EntryDelay3 so they do not collide in the dictionary.
            CreateDelayControl(@"EntryDelay", @"EntryDelay1", 3f, 1);
            CreateDelayControl(@"EntryDelay", @"EntryDelay2", 3f, 2);
            CreateDelayControl(@"EntryDelay", @"EntryDelay3", 3f, 3);
            CreateBandPassControl(@"C1HighPass1", true);
            CreateBandPassControl(@"C1LowPass", false);
            CreateParametricControl(@"C1ParametricEQ1");
            CreateParametricControl(@"C1ParametricEQ2");
            CreateParametricControl(@"C1ParametricEQ3");
            CreateParametricControl(@"C1ParametricEQ4");
            CreateParametricControl(@"C1ParametricEQ5");
            CreateCompressorControl(@"C1Compressor");
            CreateParametricControl(@"C1SideChain");
            CreateBandPassControl(@"C2HighPass1", true);
            CreateBandPassControl(@"C2LowPass", false);
            CreateParametricControl(@"C2ParametricEQ1");
            CreateParametricControl(@"C2ParametricEQ2");
            CreateParametricControl(@"C2ParametricEQ3");
            CreateParametricControl(@"C2ParametricEQ4");
            CreateParametricControl(@"C2ParametricEQ5");
            CreateCompressorControl(@"C2Compressor");
            CreateParametricControl(@"C2SideChain");
            CreateBandPassControl(@"C3HighPass1", true);
            CreateBandPassControl(@"C3HighPass2", true);
            CreateBandPassControl(@"C3LowPass", false);
            CreateParametricControl(@"C3ParametricEQ1");
            CreateParametricControl(@"C3ParametricEQ2");
            CreateParametricControl(@"C3ParametricEQ3");
            CreateParametricControl(@"C3ParametricEQ4");
            CreateParametricControl(@"C3ParametricEQ5");
            CreateParametricControl(@"C3ParametricEQ6");
            CreateCompressorControl(@"C3Compressor");
            CreateCompressorControl(@"ExitCompressor");
            // Runs once all manufacturer controls exist, so the refresh loop reaches every one of
            // them.
            ReadManufacturingValues();
        }

        public void ReadManufacturingValues()
        {
            // Public, but it does nothing outside Manufacturer mode.
            if (mCurrentUserMode != UserMode.Manufacturer)
                return;

            // Values are requested by the IP address stored on this device before the controls are
            // refreshed.
            App.Manager.ReadManufacturerValues(mIpAddress);

            // ConcurrentDictionary.Keys returns a copy of the keys, so the loop below works over a
            // fixed set of names.
            var keys = DspControls.Keys;

            // Every control re-reads its values, not only the manufacturer ones.
            keys.ForEach(key => DspControls[key].RefreshValues());
                
        }

        private static void ForEach<T>(System.Collections.Generic.IEnumerable<T> list, Action<T> proc)
        {
            // Items are processed in sequence. An exception from proc stops the loop and
            // propagates, leaving later elements unapplied.
            foreach (var item in list)
            {
                proc(item);
            }
        }

        private static bool GetBoolFrom(XElement element, string name)
        {
            // A missing child element causes a NullReferenceException. Text other than "True" or
            // "False", in any letter case, throws FormatException.
            return bool.Parse(element.Element(name).Value);
        }

        private static int GetIntFrom(XElement element, string name)
        {
            // int.Parse uses the current culture and throws FormatException on non-integer text.
            return int.Parse(element.Element(name).Value);
        }

        /// <summary>
        /// A missing child element causes a NullReferenceException here as well.
        /// </summary>
        private static double GetDoubleFrom(XElement element, string name)
        {
            // Read in the XML number form that GetControlPreset writes, whatever the culture, so
            // "1.5" and "-INF" read back as written.
            return XmlConvert.ToDouble(element.Element(name).Value);
        }

        private static string GetAttributeStringFrom(XElement element, string name)
        {
            // The explicit cast returns null instead of throwing when the attribute is absent.
            return (string)element.Attribute(name);
        }

        private XElement GetPreset(string controlName)
        {
            // Throws KeyNotFoundException if the name was never created.
            return DspControls[controlName].GetControlPreset();
        }

        public T GetControl<T>(string controlName) where T : class
        {
            // An unknown name throws, while a control of the wrong type returns null, and the
            // caller's next member access then fails.
            return DspControls[controlName] as T;
        }
        #endregion // Private Methods

        #region Factories

        private void CreateCobraNetControl(string controlName)
        {
            // Each factory passes the current IPAddress to the control. TryAdd leaves an existing
            // entry under the same key unchanged and discards the new control.
            DspControls.TryAdd(controlName, new CobraNetControl(IPAddress, controlName));
        }

        private CobraNetControl GetCobraNetControl(string controlName)
        {
            return DspControls[controlName] as CobraNetControl;
        }

        private void CreateMeterControl(string controlName)
        {
            DspControls.TryAdd(controlName, new MeterControl(IPAddress, controlName));
        }

        private void CreateRouterControl(string controlName)
        {
            DspControls.TryAdd(controlName, new RouterControl(IPAddress, controlName));
        }

        private void CreateGainControl(string controlName)
        {
            DspControls.TryAdd(controlName, new GainControl(IPAddress, controlName));
        }

        private void CreateSineWaveControl(string controlName)
        {
            DspControls.TryAdd(controlName, new SineWaveControl(IPAddress, controlName));
        }

        private void CreatePinkNoiseControl(string controlName)
        {
            DspControls.TryAdd(controlName, new PinkNoiseControl(IPAddress, controlName));
        }

        private void CreateShelfControl(string controlName, bool isLowShelf)
        {
            DspControls.TryAdd(controlName, new ShelfControl(IPAddress, controlName, isLowShelf));
        }

        private void CreateDelayControl(string controlName, string altName, double maxDelay, int tap)
        {
            // Keyed by altName rather than controlName, so several controls can share one name and
            // differ by tap.
            DspControls.TryAdd(altName, new DelayControl(IPAddress, controlName, maxDelay, tap));
        }

        private void CreateCompressorControl(string controlName)
        {
            DspControls.TryAdd(controlName, new CompressorControl(IPAddress, controlName));
        }

        private void CreateParametricControl(string controlName)
        {
            DspControls.TryAdd(controlName, new ParametricControl(IPAddress, controlName));
        }

        private void CreateGpioControl(string controlName)
        {
            // The GPIO control also receives a reference to this device.
            DspControls.TryAdd(controlName, new GpioControl(this, IPAddress, controlName));
        }

        private void CreateBandPassControl(string controlName, bool isHighPass)
        {
            // The flag tells high-pass from low-pass. See the C1, C2 and C3 calls in
            // CreateManufacturerControls.
            DspControls.TryAdd(controlName, new BandPassControl(IPAddress, controlName, isHighPass));
        }
        #endregion // Factories

    }
}
