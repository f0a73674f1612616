using System;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using DeviceProperty = CobraMote.CobraNetControls.DeviceProperty;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Represents a CobraMote AmpControl.
    /// </summary>
    public class RouterControl : DspControlBase
    {
        /// <summary>
        /// Holds the selected port index; it begins at 0 until the device reports.
        /// </summary>
        readonly DeviceProperty mOutput;

        /// <summary>
        /// Constructs an instance of the <see cref="RouterControl" />.
        /// </summary>
        /// <param name="ipAddress">A CobraNet IP address</param>
        /// <param name="controlName">The name of the control</param>
        public RouterControl(string ipAddress, string controlName) : base(ipAddress, controlName)
        {
            mOutput = new DeviceProperty(controlName + "_Out", 0);
            PropertyPublisher.Register(mOutput);
        }

        /// <summary>
        /// Gets or sets the value in the Output property.
        /// </summary>
        /// <remarks>
        /// This represents a port index for which socket is selected
        /// </remarks>
        public virtual int Output
        {
            // Raw integer port index, no conversion.
            get { return mOutput.RawValue; }
            set
            {
                // -1 is ignored; a list with nothing selected reports it, so it must not reach the
                // device.
                if (value == -1) return;
                // Unchanged values send no write and raise no signal.
                if (mOutput.RawValue == value) return;
                mOutput.RawValue = value;
                UpdateDevice(mOutput);

                SignalProperty("Output");
            }
        }

        /// <summary>
        /// Retrieves the XML representation of this instance
        /// </summary>
        /// <returns>The <see cref="XElement"/></returns>
        public override XElement GetControlPreset()
        {
            // Saves the raw port index.
            return new XElement("dsp_element", new XAttribute("title", ControlName), new XAttribute("type", "RouterChannel"),
                           new XElement("output", Output));
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iValue">
        /// The raw value representation...
        /// </param>
        public void SetControlValues(int iValue)
        {
            // Device updates bypass the -1 and equality checks.
            mOutput.RawValue = iValue;
            SignalProperty("Output");
        }

        /// <summary>
        /// Force the signaling of property changes.  This should be used for initialization only.
        /// </summary>
        public override void RefreshValues()
        {
            // Signals every public property for initial binding.
            Type t = typeof(RouterControl);
            var properties = t.GetProperties();

            foreach (var property in properties)
            {
                SignalProperty(property.Name);
            }
        }
    }
}
