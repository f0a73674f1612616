using System;
using System.Threading;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using DeviceProperty = CobraMote.CobraNetControls.DeviceProperty;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Represents the A800 parametric control
    /// </summary>
    public sealed class ParametricControl : DspControlBase
    {
        /// <summary>
        /// Amplitude component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mAmplitude;

        /// <summary>
        /// BandWidth component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mBandwidth;

        /// <summary>
        /// Clip component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mClip;

        /// <summary>
        /// Gain component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mGain;

        /// <summary>
        /// A local representation of the bandwidth
        /// </summary>
        double mLocalBandwidth = 0.1;

        /// <summary>
        /// Throttles clip updates; begins at construction, so a clip status within the first 400 ms
        /// is ignored.
        /// </summary>
        DateTime mLastRead = DateTime.Now;

        /// <summary>
        /// Initializes a new instance of the <see cref="ParametricControl" /> class.
        /// </summary>
        /// <param name="ipAddress">A CobraNet IP address</param>
        /// <param name="controlName">The name of the control</param>
        public ParametricControl(string ipAddress, string controlName) : base(ipAddress, controlName)
        {
            // We'll assume full gain
            mAmplitude = new DeviceProperty(controlName + "_Amplitude", 31);
            // The unit sets the bandwidth property from frequency alone, in the Amplitude setter.
            mBandwidth = new DeviceProperty(controlName + "_Bandwidth", 31);
            mGain = new DeviceProperty(controlName + "_Gain", 29);
            mClip = new DeviceProperty(controlName + "_Clip", 0);

            // Register that we are listening for CobraNet property changes
            PropertyPublisher.Register(mAmplitude, mBandwidth, mGain, mClip);

            // Make the default sample rate the correct value
            SampleRate = 48000;
        }

        /// <summary>
        /// Gets or sets the control amplitude (frequency).
        /// </summary>
        /// <remarks>
        /// See auto-gain compatibility statement regarding Amplitude.
        /// This frequency reads from: 20 to 20,000 Hz
        /// </remarks>
        public double Amplitude
        {
            // Frequency is read back from the bandwidth property, not from the amplitude property.
            get { return CobraNetConversions.ParametricAmplitudeFromCobraNet(mBandwidth.DoubleValue, SampleRate); }
            set
            {
                // Skips the device write when the converted value matches, so repeated equal sets
                // send nothing.
                if (mAmplitude.DoubleValue == CobraNetConversions.ParametricAmplitudeToCobraNet(value, mLocalBandwidth, Gain, SampleRate)) return;
                mAmplitude.DoubleValue = CobraNetConversions.ParametricAmplitudeToCobraNet(value, mLocalBandwidth, Gain, SampleRate);
                // Frequency is written into two properties: the amplitude value also depends on
                // bandwidth and gain.
                mBandwidth.DoubleValue = CobraNetConversions.ParametricFrequencyToCobraNet(value, SampleRate);

                // Update the device
                UpdateDevice(GetControlValues());

                SignalProperty("Amplitude");
            }
        }

        /// <summary>
        /// Gets or sets the control bandwidth.
        /// </summary>
        /// <remarks>
        /// Since this control cannot write via Threaded Value, you 
        /// need to be careful where you set compatible values.
        /// </remarks>
        public double BandWidth
        {
            // Bandwidth is derived from frequency, amplitude and gain, so it shifts whenever any
            // of those changes.
            get { return CobraNetConversions.ParametricBandWidthFromCobraNet(Amplitude, mAmplitude.DoubleValue, Gain, SampleRate); }
            set
            {
                // Only amplitude is rewritten; the bandwidth property stays tied to frequency.
                mAmplitude.DoubleValue = CobraNetConversions.ParametricAmplitudeToCobraNet(Amplitude, value, Gain, SampleRate);

                // Update the device
                UpdateDevice(GetControlValues());

                SignalProperty("BandWidth");
                // Updated after the device write and signal, so the getter and the local copy can
                // differ for a moment.
                Interlocked.Exchange(ref mLocalBandwidth, value);
            }
        }

        /// <summary>
        /// Gets whether the control clip status
        /// </summary>
        public bool Clip
        {
            // Set only by the throttled status updates or by a full SetControlValues.
            get { return mClip.BoolValue; }
        }

        /// <summary>
        /// Gets or sets the control gain.
        /// </summary>
        /// <remarks>
        /// See auto-gain compatibility statement regarding Gain.
        /// </remarks>
        public double Gain
        {
            // Stored as a voltage and shown in dB.
            get { return CobraNetConversions.DecibleFromVoltage(mGain.DoubleValue); }
            set
            {
                // Gain must be stored first; amplitude then uses the same gain so the filter shape
                // is kept.
                mGain.DoubleValue = CobraNetConversions.DecibleToVoltage(value);
                // Uses the saved local bandwidth, because the derived BandWidth would already
                // reflect the new gain.
                mAmplitude.DoubleValue = CobraNetConversions.ParametricAmplitudeToCobraNet(Amplitude, mLocalBandwidth, value, SampleRate);

                // Update the device
                UpdateDevice(GetControlValues());

                SignalProperty("Gain");
            }
        }

        /// <summary>
        /// Get or set the sample rate for the CobraNet property
        /// </summary>
        public int SampleRate { get; set; }

        /// <summary>
        /// Always sends amplitude, bandwidth and gain together, so the device never gets a partial
        /// filter. Clip is read-only and not sent.
        /// </summary>
        CobraNetControlValues GetControlValues()
        {
            // Add our channel settings
            var values = new CobraNetControlValues();
            values.AddValues(mAmplitude);
            values.AddValues(mBandwidth);
            values.AddValues(mGain);

            return values;
        }

        /// <summary>
        /// Retrieves the XML representation of this instance
        /// </summary>
        /// <returns>The <see cref="XElement"/></returns>
        /// <remarks>
        /// For gain compatibility, see auto-gain some values must be written before others.
        /// 
        /// Frequency and gain are in dB.
        /// Bandwidth is in octaves.
        /// </remarks>
        public override XElement GetControlPreset()
        {
            // Frequency comes before gain and bandwidth, which are derived from it; loaders should
            // apply them in this order.
            return new XElement("dsp_element", new XAttribute("title", ControlName), new XAttribute("type", "Parametric"),
                                new XComment("The frequency in Hz."),
                                new XElement("frequency", Amplitude),
                                new XComment("The gain value in dB."),
                                new XElement("gain", Gain),
                                new XElement("bandwidth", BandWidth));
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iClip">
        /// The CobraNet value indicating clip status
        /// </param>
        public void SetControlStatus(int iClip)
        {
            // Clip updates faster than every 400 ms are dropped instead of queued.
            if (DateTime.Now <= mLastRead.AddMilliseconds(400)) return;
            mLastRead = DateTime.Now;

            mClip.RawValue = iClip;
            SignalProperty("Clip");
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iAmplitude">
        /// The CobraNet value indicating frequency
        /// </param>
        /// <param name="iGain">
        /// The CobraNet value indicating gain
        /// </param>
        /// <param name="iBandwidth">
        /// The CobraNet value indicating bandwidth
        /// </param>
        /// <param name="iClip">
        /// The CobraNet value indicating clip status
        /// </param>
        public void SetControlValues(int iAmplitude, int iGain, int iBandwidth, int iClip)
        {
            // All raw values are stored before anything is derived, since the derivations read
            // several of them.
            mAmplitude.RawValue = iAmplitude;
            mGain.RawValue = iGain;
            mBandwidth.RawValue = iBandwidth;
            mClip.RawValue = iClip;

            // Keep track of a locally represented bandwidth version of the down-sampled device bandwidth
            SetLocalBandWidth();

            SignalProperty("Amplitude", "Gain", "BandWidth", "Clip");
        }

        /// <summary>
        /// Keeps bandwidth in real units for later gain or frequency writes, so repeated
        /// conversions do not drift.
        /// </summary>
        void SetLocalBandWidth()
        {
            Interlocked.Exchange(ref mLocalBandwidth, CobraNetConversions.ParametricBandWidthFromCobraNet(Amplitude, mAmplitude.DoubleValue, Gain, SampleRate));
        }

        /// <summary>
        /// Force the signaling of property changes.  This should be used for initialization only.
        /// </summary>
        public override void RefreshValues()
        {
            Type t = typeof(ParametricControl);
            var properties = t.GetProperties();

            foreach (var property in properties)
            {
                SignalProperty(property.Name);
            }
        }
    }
}
