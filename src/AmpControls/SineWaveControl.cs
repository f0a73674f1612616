using System;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using DeviceProperty = CobraMote.CobraNetControls.DeviceProperty;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Represents the A800 sine wave control
    /// </summary>
    public sealed class SineWaveControl : DspControlBase
    {
        /// <summary>
        /// Gain component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mGain;

        /// <summary>
        /// Omega component of CobraNet property setting
        /// </summary>
        readonly DeviceProperty mOmega;

        /// <summary>
        /// Initializes a new instance of the <see cref="SineWaveControl"/> class.
        /// </summary>
        /// <param name="ipAddress">A CobraNet IP address</param>
        /// <param name="controlName">The name of the control</param>
        public SineWaveControl(string ipAddress, string controlName) : base(ipAddress, controlName)
        {
            // We'll assume full gain
            mOmega = new DeviceProperty(controlName + "_Omega", 31);
            // Both start at 31 until the device reports.
            mGain = new DeviceProperty(controlName + "_Gain", 31);

            // Register that we are listening for CobraNet property changes
            PropertyPublisher.Register(mOmega, mGain);

            // Make the default sample rate the correct value
            SampleRate = 48000;
        }

        /// <summary>
        /// Gets or sets the CobraNet property gain for sine wave output
        /// </summary>
        public double Gain
        {
            get
            {
                // Uses the sine-specific dB conversion.
                return CobraNetConversions.SineDecibleFromCobraNetValue(mGain.DoubleValue);
            }
            set
            {
                // Deal with the sloppy precision that DSP control equipment adds
                if (mGain.DoubleValue == CobraNetConversions.SineDecibleToCobraNetValue(value)) return;

                mGain.DoubleValue = CobraNetConversions.SineDecibleToCobraNetValue(value);

                // Update the device
                UpdateDevice(mGain);

                SignalProperty("Gain");
            }
        }

        /// <summary>
        /// Gets or sets the CobraNet property omega for sine wave output
        /// </summary>
        public double Omega
        {
            // Omega is stored per sample, so the shown frequency depends on SampleRate, 48000 by
            // default.
            get { return CobraNetConversions.SineOmegaToFrequency(mOmega.DoubleValue, SampleRate); }
            set
            {
                // Deal with the sloppy precision that DSP control equipment adds
                if (mOmega.DoubleValue == CobraNetConversions.SineOmegaFromFrequency(value, SampleRate)) return;

                // Cobranet samples at 48Khz.  The conversion needs to factor that in
                mOmega.DoubleValue = CobraNetConversions.SineOmegaFromFrequency(value, SampleRate);

                // Update the device
                UpdateDevice(mOmega);

                SignalProperty("Omega");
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
        public override XElement GetControlPreset()
        {
            // The preset writes the frequency in Hz, not the raw omega.
            return new XElement("dsp_element", new XAttribute("title", ControlName), new XAttribute("type", "SineWave"),
                                new XComment("The frequency in Hz."),
                                new XElement("frequency", Omega),
                                new XComment("The gain value in dB."),
                                new XElement("gain", Gain));
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iOmega">
        /// The CobraNet value indicating omega
        /// </param>
        /// <param name="iGain">
        /// The CobraNet value indicating gain
        /// </param>
        public void SetControlValues(int iOmega, int iGain)
        {
            // Device updates set both without writing back.
            mOmega.RawValue = iOmega;
            mGain.RawValue = iGain;

            SignalProperty("Omega", "Gain");
        }

        /// <summary>
        /// Force the signaling of property changes.  This should be used for initialization only.
        /// </summary>
        public override void RefreshValues()
        {
            // Signals every public property for initial binding.
            Type t = typeof(SineWaveControl);
            var properties = t.GetProperties();

            foreach (var property in properties)
            {
                SignalProperty(property.Name);
            }
        }
    }
}
