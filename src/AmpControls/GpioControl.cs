using System;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using CobraMote.CobraMoteDevice;
using CobraMote.Model;
using CobraMote.Properties;
using DeviceProperty = CobraMote.CobraNetControls.DeviceProperty;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Represents an Amp GPIO control.
    /// The Gpio is a building block for referencing settings on the FPGA controller.
    /// </summary>
    public class GpioControl : DspControlBase
    {
        /// <summary>
        /// Holds the packed GPIO bits; every property below reads from or writes through this one
        /// object.
        /// </summary>
        readonly CobraMoteGpio mCobraMoteGpio;

        /// <summary>
        /// Store a locally representation of the current ip address
        /// </summary>
        readonly string mIpAddress;

        /// <summary>
        /// Allow local control of when we want to poll for the meter value
        /// </summary>
        readonly int mMuxPollRate;

        /// <summary>
        /// The wrapping device model
        /// </summary>
        readonly CDevice mParentDevice;

        /// <summary>
        /// The descriptor for updating the read gpio value
        /// </summary>
        readonly DeviceProperty mReadDevice;

        /// <summary>
        /// The descriptor for updating the write gpio value
        /// </summary>
        readonly DeviceProperty mWriteDevice;

        /// <summary>
        /// Keep track of the high voltage output level.
        /// </summary>
        double mHighOutputValue;

        /// <summary>
        /// Keep track of input meter value
        /// </summary>
        double mInputMeterValue;

        /// <summary>
        /// Keep track of the low voltage output level.
        /// </summary>
        double mLowOutputValue;

        /// <summary>
        /// Keep track of the mid voltage output level.
        /// </summary>
        double mMidOutputValue;

        /// <summary>
        /// Allow sync on the clip for a thread safe manner
        /// </summary>
        DateTime mSyncClipTime = DateTime.Now;

        /// <summary>
        /// Allow sync on the mux for a thread safe manner
        /// </summary>
        DateTime mSyncMuxTime = DateTime.Now;

        /// <summary>
        /// Initializes a new instance of the <see cref="GpioControl" /> class.
        /// This control will alert the user of current flow and standby status.
        /// </summary>
        /// <param name="parent">The wrapping device model</param>
        /// <param name="ipAddress">A CobraNet IP address</param>
        /// <param name="controlName">The name of the control</param>
        public GpioControl(CDevice parent, string ipAddress, string controlName) : base(ipAddress, controlName)
        {
            // Kept so status updates can be forwarded to the owning device along with its model.
            mParentDevice = parent;
            mIpAddress = ipAddress;

            // Create the communication methods for processing Gpio data
            mReadDevice = new DeviceProperty(controlName + "_Read", 0);
            // Reads and writes use separate properties; both start at zero until the device
            // reports.
            mWriteDevice = new DeviceProperty(controlName + "_Write", 0);

            // Register that we are listening for CobraNet property changes
            PropertyPublisher.Register(new[] { mReadDevice, mWriteDevice });

            // Built before the poll rate is read, so no property getter can run against a null
            // GPIO object.
            mCobraMoteGpio = new CobraMoteGpio();

            // Read how often the mux should be polled
            mMuxPollRate = new Settings().GpioPollRate;
        }

        /// <summary>
        /// Gets the channel one voltage (Amps * Ohms).
        /// </summary>
        public virtual double Channel1Current
        {
            // All three channel readings share one meter value and differ only by the rail output
            // paired with it, so a reading is only meaningful while the mux points at that
            // channel.
            get { return CobraNetConversions.VoltageScaling(mInputMeterValue, mLowOutputValue); }
        }

        /// <summary>
        /// Gets the channel two voltage (Amps * Ohms).
        /// </summary>
        public virtual double Channel2Current
        {
            // Uses the mid rail output against the shared meter value.
            get { return CobraNetConversions.VoltageScaling(mInputMeterValue, mMidOutputValue); }
        }

        /// <summary>
        /// Gets the channel three voltage (Amps * Ohms).
        /// </summary>
        public virtual double Channel3Current
        {
            // Uses the high rail output against the shared meter value.
            get { return CobraNetConversions.VoltageScaling(mInputMeterValue, mHighOutputValue); }
        }

        /// <summary>
        /// True if the amp is in clip mode.
        /// </summary>
        public virtual bool Clip
        {
            // Taken from the last ReadValue given to the GPIO object, not from a separate
            // property.
            get { return mCobraMoteGpio.ClipDetect; }
        }

        /// <summary>
        /// Gets or sets the program select setting.
        /// This controls which output the user sees from the hardware.
        /// </summary>
        public virtual bool ProgramSelect
        {
            // Reports the local GPIO state, which a later SetControlValues can overwrite.
            get { return mCobraMoteGpio.ProgramSelect; }
            set
            {
                // Change the local bit first so that WriteValue below already carries it.
                mCobraMoteGpio.ProgramSelect = value;

                // Update the associated device
                mWriteDevice.RawValue = mCobraMoteGpio.WriteValue;
                // The write sends the whole packed word, so standby and mux bits go out along with
                // program select.
                UpdateDevice(mWriteDevice);

                // Raised only after the device write has been sent.
                SignalProperty("ProgramSelect");
            }
        }

        /// <summary>
        /// True if the amp is in protect mode.
        /// </summary>
        public virtual bool Protect
        {
            get { return mCobraMoteGpio.Protect; }
        }

        /// <summary>
        /// Gets or sets whether all outputs are in standby mode.
        /// </summary>
        public virtual bool StandbyAll
        {
            // True only when all three channels are in standby; any single active channel makes it
            // false.
            get { return mCobraMoteGpio.StandbyChannel1 && mCobraMoteGpio.StandbyChannel2 && mCobraMoteGpio.StandbyChannel3; }
            set
            {
                // Update the locals
                StandbyChannel1 = value;
                // Each setter sends its own device write, so a change of all three sends three
                // writes in a row.
                StandbyChannel2 = value;
                // StandbyAll is not signalled here; watchers see it on the next timed status
                // signal.
                StandbyChannel3 = value;
            }
        }

        /// <summary>
        /// Gets or sets whether channel one output is in standby mode.
        /// </summary>
        public virtual bool StandbyChannel1
        {
            // Reflects the latest bits, whether set locally or read from the device.
            get { return mCobraMoteGpio.StandbyChannel1; }
            set
            {
                // Set the bit first so the packed WriteValue includes it.
                mCobraMoteGpio.SetStandbyMode(StandbyMode.Channel1, value);

                // Update the associated device
                mWriteDevice.RawValue = mCobraMoteGpio.WriteValue;
                // Sends the full packed word, keeping the other channels' standby bits as they
                // are.
                UpdateDevice(mWriteDevice);

                SignalProperty("StandbyChannel1");
            }
        }

        /// <summary>
        /// Gets or sets whether channel two output is in standby mode.
        /// </summary>
        public virtual bool StandbyChannel2
        {
            // Reflects the latest bits, whether set locally or read from the device.
            get { return mCobraMoteGpio.StandbyChannel2; }
            set
            {
                // Set the bit first so the packed WriteValue includes it.
                mCobraMoteGpio.SetStandbyMode(StandbyMode.Channel2, value);

                // Update the associated device
                mWriteDevice.RawValue = mCobraMoteGpio.WriteValue;
                UpdateDevice(mWriteDevice);

                SignalProperty("StandbyChannel2");
            }
        }

        /// <summary>
        /// Gets or sets whether channel three output is in standby mode.
        /// </summary>
        public virtual bool StandbyChannel3
        {
            // Reflects the latest bits, whether set locally or read from the device.
            get { return mCobraMoteGpio.StandbyChannel3; }
            set
            {
                // Set the bit first so the packed WriteValue includes it.
                mCobraMoteGpio.SetStandbyMode(StandbyMode.Channel3, value);

                // Update the associated device
                mWriteDevice.RawValue = mCobraMoteGpio.WriteValue;
                UpdateDevice(mWriteDevice);

                SignalProperty("StandbyChannel3");
            }
        }

        /// <summary>
        /// Gets the Celsius temperature of the amp.
        /// </summary>
        public virtual double Temperature
        {
            // Reads the same shared meter value as the channel currents, so it holds only while
            // the mux is on Temperature.
            get { return CobraNetConversions.DecibleToCelsius(mInputMeterValue); }
        }

        /// <summary>
        /// Allow locking in to the current mux mode
        /// </summary>
        public virtual MuxMode CurrentMuxMode
        {
            // Tells a reader which of the readings above the shared meter value currently belongs
            // to.
            get { return mCobraMoteGpio.MuxMode; }
        }

        /// <summary>
        /// Retrieves the XML representation of this instance
        /// </summary>
        /// <returns>The <see cref="XElement" />.</returns>
        public override XElement GetControlPreset()
        {
            // Saves standby and program select only; meter, clip and mux state are live readings
            // and are left out of the preset.
            return new XElement("dsp_element", new XAttribute("title", ControlName), new XAttribute("type", "GPIO"),
                                new XElement("channel1Standby", StandbyChannel1),
                                new XElement("channel2Standby", StandbyChannel2),
                                new XElement("channel3Standby", StandbyChannel3),
                                new XElement("programSelect", ProgramSelect));
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iValue">
        /// The raw value representation...
        /// </param>
        internal void SetControlValues(int iValue)
        {
            // Store the raw word first so the GPIO object decodes the same value as the read
            // property.
            mReadDevice.RawValue = iValue;
            mCobraMoteGpio.ReadValue = mReadDevice.RawValue;

            // Check for clip at a faster rate than reading the mux setting
            if (DateTime.Now > mSyncClipTime.AddMilliseconds(200))
            {
                // Reset before signalling, so a clip signal goes out at most once every 200 ms
                // however often reads arrive.
                mSyncClipTime = DateTime.Now;

                // Notify any watchers that new values are available
                SignalProperty("Clip", "Protect", "StandbyChannel1", "StandbyChannel2", "StandbyChannel3", "StandbyAll", "ProgramSelect");
                // Status goes out with a Clip tag on this faster cadence, apart from the mux cycle
                // below.
                SendStatusUpdate(NotificationType.Clip);
            }

            // Allow dynamic polling for different meter readings
            if (DateTime.Now <= mSyncMuxTime.AddMilliseconds(mMuxPollRate)) return;
            // Stamp the time before advancing so the next step waits a full poll period.
            mSyncMuxTime = DateTime.Now;

            // Notify any watchers that new values are available
            SendStatusUpdate(NotificationType.Multiplexer);

            // Determine which mux mode we are in and update
            switch (mCobraMoteGpio.MuxMode)
            {
                // Round-robin: channel 1, 2, 3, then temperature, and back. Each case signals the
                // reading the meter holds now, then points the mux at the next one.
                case MuxMode.ChannelOneCurrent:
                    SignalProperty("Channel1Current");
                    mCobraMoteGpio.SetMuxMode(MuxMode.ChannelTwoCurrent);
                    break;

                case MuxMode.ChannelTwoCurrent:
                    SignalProperty("Channel2Current");
                    mCobraMoteGpio.SetMuxMode(MuxMode.ChannelThreeCurrent);
                    break;

                case MuxMode.ChannelThreeCurrent:
                    SignalProperty("Channel3Current");
                    mCobraMoteGpio.SetMuxMode(MuxMode.Temperature);
                    break;

                case MuxMode.Temperature:
                    SignalProperty("Temperature");
                    // Temperature wraps back to channel one, so the cycle has four steps; with a
                    // 500 ms poll rate a full cycle takes about 2 s.
                    mCobraMoteGpio.SetMuxMode(MuxMode.ChannelOneCurrent);
                    break;
            }

            // Update the associated device
            mWriteDevice.RawValue = mCobraMoteGpio.WriteValue;
            // Send the new mux selection to the device so the next meter value matches the new
            // mode.
            UpdateDevice(mWriteDevice);
        }

        /// <summary>
        /// Allow updates of changes from Gpio based updates
        /// </summary>
        /// <param name="notificationType">The current mux type</param>
        private void SendStatusUpdate(NotificationType notificationType)
        {
            // Sends every reading at once, but only the one that matches CurrentMuxMode comes from
            // the present meter value.
            mParentDevice.SendStatusUpdate(new DeviceStatusData(mIpAddress, Clip, Temperature, Channel1Current, Channel2Current, Channel3Current, CurrentMuxMode, mParentDevice.DeviceModel, notificationType));
        }

        /// <summary>
        /// Allow interface updating of the meter value.
        /// </summary>
        /// <param name="meterValue">The raw meter value</param>
        internal void SetMeterValue(double meterValue)
        {
            // Called from a different path than the property getters; the exchange makes the
            // 64-bit double store atomic.
            System.Threading.Interlocked.Exchange(ref mInputMeterValue, meterValue);
        }

        /// <summary>
        /// Allow interface updating of the output values.
        /// </summary>
        /// <param name="lowValue">The low rail output value</param>
        /// <param name="midValue">The mid rail output value</param>
        /// <param name="highValue">The high rail output value</param>
        internal void SetOutputValues(double lowValue, double midValue, double highValue)
        {
            // Each rail is swapped on its own, so a reader may see a mix of old and new rails
            // between the three calls.
            System.Threading.Interlocked.Exchange(ref mLowOutputValue, lowValue);
            System.Threading.Interlocked.Exchange(ref mMidOutputValue, midValue);
            System.Threading.Interlocked.Exchange(ref mHighOutputValue, highValue);
        }

        /// <summary>
        /// Force the signaling of property changes.  This should be used for initialization only.
        /// </summary>
        public override void RefreshValues()
        {
            // Signals every public property, including ones that are read-only or unchanged.
            Type t = typeof(GpioControl);
            var properties = t.GetProperties();

            foreach (var property in properties)
            {
                SignalProperty(property.Name);
            }
        }
    }
}
