using System;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using DeviceProperty = CobraMote.CobraNetControls.DeviceProperty;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Represents an Amp Pink Noise control
    /// </summary>
    public class PinkNoiseControl : DspControlBase
    {
        /// <summary>
        /// Starts at 31 until the device reports a value.
        /// </summary>
        readonly DeviceProperty mGain;

        /// <summary>
        /// Initializes a new instance of the <see cref="PinkNoiseControl" /> class.
        /// </summary>
        /// <param name="ipAddress">A CobraNet IP address</param>
        /// <param name="controlName">The name of the control</param>
        public PinkNoiseControl(string ipAddress, string controlName) : base(ipAddress, controlName)
        {
            // We'll assume full gain
            mGain = new DeviceProperty(controlName + "_Gain", 31);

            // Register that we are listening for CobraNet property changes
            PropertyPublisher.Register(mGain);
        }

        /// <summary>
        /// Gets or sets the control gain value.
        /// </summary>
        public virtual double Gain
        {
            // Gain uses the pink-noise conversion, not the shared voltage one.
            get { return CobraNetConversions.PinkDecibleFromCobraNetValue(mGain.DoubleValue); }
            set
            {
                // Deal with the sloppy precision that DSP control equipment adds
                if (mGain.DoubleValue == CobraNetConversions.PinkDecibleToCobraNetValue(value)) return;

                // Converted once more for storage; the check above sends no write when the value
                // is the same.
                mGain.DoubleValue = CobraNetConversions.PinkDecibleToCobraNetValue(value);

                // Update the device
                UpdateDevice(mGain);

                SignalProperty("Gain");
            }
        }

        /// <summary>
        /// Retrieves the XML representation of this instance
        /// </summary>
        /// <returns>The <see cref="XElement"/></returns>
        public override XElement GetControlPreset()
        {
            // Only gain is saved; the control has no other setting.
            return new XElement("dsp_element", new XAttribute("title", ControlName), new XAttribute("type", "PinkNoise"),
                           new XComment("The gain value in dB."),
                           new XElement("gain", Gain));
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iValue">
        /// The raw value representation...
        /// </param>
        public void SetControlValues(int iValue)
        {
            // Device updates skip the equality check and UpdateDevice, so no echo write goes back.
            mGain.RawValue = iValue;
            SignalProperty("Gain");
        }

        /// <summary>
        /// Force the signaling of property changes.  This should be used for initialization only.
        /// </summary>
        public override void RefreshValues()
        {
            // Signals every public property for initial binding.
            Type t = typeof(PinkNoiseControl);
            var properties = t.GetProperties();

            foreach (var property in properties)
            {
                SignalProperty(property.Name);
            }
        }
    }
}
