using System;
using System.Threading;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using DeviceProperty = CobraMote.CobraNetControls.DeviceProperty;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Represents the A800 shelf control
    /// </summary>
    public sealed class ShelfControl : DspControlBase
    {
        /// <summary>
        /// Amplitude component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mAmplitude;

        /// <summary>
        /// Clip component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mClip;

        /// <summary>
        /// Gain component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mGain;

        /// <summary>
        /// Determines if this instance represents a low shelf.
        /// </summary>
        readonly bool mIsLowShelf;

        /// <summary>
        /// A local representation of the amplitude for clone control of the CobraNet property
        /// </summary>
        double mLocalAmplitude;

        /// <summary>
        /// Throttles clip updates to once per 300 ms.
        /// </summary>
        DateTime mLastRead = DateTime.Now;

        /// <summary>
        /// Initializes a new instance of the <see cref="ShelfControl" /> class.
        /// </summary>
        /// <param name="ipAddress">A CobraNet IP address</param>
        /// <param name="controlName">The name of the control</param>
        /// <param name="isLowShelf">When true, the control operates as a low shelf.  When false it operates as a high shelf.</param>
        public ShelfControl(string ipAddress, string controlName, bool isLowShelf) : base(ipAddress, controlName)
        {
            // Chooses which shelf formula every frequency conversion uses.
            mIsLowShelf = isLowShelf;

            // We'll assume full gain
            mAmplitude = new DeviceProperty(controlName + "_Amplitude", 31);
            // Gain starts at 29, amplitude at 31.
            mGain = new DeviceProperty(controlName + "_Gain", 29);
            mClip = new DeviceProperty(controlName + "_Clip", 0);

            // Register that we are listening for CobraNet property changes
            PropertyPublisher.Register(mAmplitude, mGain, mClip);

            // Make the default sample rate the correct value
            SampleRate = 48000;
        }

        /// <summary>
        /// Gets or sets the control amplitude.
        /// </summary>
        /// <remarks>
        /// See auto-gain compatibility statement regarding Amplitude.
        /// </remarks>
        public double Amplitude
        {
            // Frequency depends on gain, so changing the gain alone changes this reading unless
            // amplitude is rewritten.
            get { return CobraNetConversions.ShelfFrequencyFromAmplitude(Gain, mAmplitude.DoubleValue, SampleRate, mIsLowShelf); }
            set
            {
                // Skips the write when the converted value is the same.
                if (mAmplitude.DoubleValue == CobraNetConversions.ShelfFrequencyToAmplitude(Gain, value, SampleRate, mIsLowShelf)) return;

                mAmplitude.DoubleValue = CobraNetConversions.ShelfFrequencyToAmplitude(Gain, value, SampleRate, mIsLowShelf);

                // Update the device
                UpdateDevice(mAmplitude);

                SignalProperty("Amplitude");
                // Keeps the frequency the user asked for, so a later gain change can rebuild
                // amplitude around it.
                Interlocked.Exchange(ref mLocalAmplitude, value);
            }
        }

        /// <summary>
        /// Gets whether the control clip status
        /// </summary>
        public bool Clip
        {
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
            // Stored as a voltage, shown in dB.
            get { return CobraNetConversions.DecibleFromVoltage(mGain.DoubleValue); }
            set
            {
                // Deal with the sloppy precision that DSP control equipment adds
                if (mGain.DoubleValue == CobraNetConversions.DecibleToVoltage(value)) return;

                // Gain is sent before amplitude, since amplitude is worked out from the new gain.
                mGain.DoubleValue = CobraNetConversions.DecibleToVoltage(value);

                // Update the device
                UpdateDevice(mGain);

                SignalProperty("Gain");

                // Update Amplitude
                mAmplitude.DoubleValue = CobraNetConversions.ShelfFrequencyToAmplitude(value, mLocalAmplitude, SampleRate, mIsLowShelf);

                // Update the device
                UpdateDevice(mAmplitude);

                // A single gain change makes two device writes and two signals.
                SignalProperty("Amplitude");
            }
        }

        /// <summary>
        /// Get or set the sample rate for the CobraNet property
        /// </summary>
        public int SampleRate { get; set; }

        /// <summary>
        /// Retrieves the XML representation of this instance
        /// </summary>
        /// <returns>The <see cref="XElement"/></returns>
        /// <remarks>
        /// For gain compatibility, see auto-gain some values must be written before others.
        /// 
        /// Amplitude and gain are in dB.
        /// </remarks>
        public override XElement GetControlPreset()
        {
            // Frequency is saved before gain, though gain must be in place before frequency
            // converts correctly.
            return new XElement("dsp_element", new XAttribute("title", ControlName), new XAttribute("type", "Shelf"),
                                new XComment("The frequency in Hz."),
                                new XElement("frequency", Amplitude),
                                new XComment("The gain value in dB."),
                                new XElement("gain", Gain));
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iClip">
        /// The CobraNet value indicating clip status
        /// </param>
        public void SetControlStatus(int iClip)
        {
            // Clip updates faster than every 300 ms are dropped.
            if (DateTime.Now <= mLastRead.AddMilliseconds(300)) return;
            mLastRead = DateTime.Now;

            mClip.RawValue = iClip;
            SignalProperty("Clip");
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iAmplitude">
        /// The CobraNet value indicating amplitude
        /// </param>
        /// <param name="iGain">
        /// The CobraNet value indicating gain
        /// </param>
        public void SetControlValues(int iAmplitude, int iGain)
        {
            // Store both raw values before deriving, since frequency depends on gain.
            mAmplitude.RawValue = iAmplitude;
            mGain.RawValue = iGain;

            // Keep track of a locally represented amplitude version of the down-sampled device value
            Interlocked.Exchange(ref mLocalAmplitude, CobraNetConversions.ShelfFrequencyFromAmplitude(Gain, mAmplitude.DoubleValue, SampleRate, mIsLowShelf));

            SignalProperty("Amplitude", "Gain");
        }

        /// <summary>
        /// Force the signaling of property changes.  This should be used for initialization only.
        /// </summary>
        public override void RefreshValues()
        {
            Type t = typeof(ShelfControl);
            var properties = t.GetProperties();

            foreach (var property in properties)
            {
                SignalProperty(property.Name);
            }
        }
    }
}
