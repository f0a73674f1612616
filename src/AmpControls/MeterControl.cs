using System;
using CobraMote.CobraNetControls;
using DeviceProperty = CobraMote.CobraNetControls.DeviceProperty;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Represents an Amp Meter control
    /// </summary>
    public class MeterControl : DspControlBase
    {
        readonly DeviceProperty mLevel;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeterControl" /> class.
        /// </summary>
        /// <param name="ipAddress">A CobraNet IP address</param>
        /// <param name="controlName">The name of the control</param>
        public MeterControl(string ipAddress, string controlName) : base(ipAddress, controlName)
        {
            // Create the communication method for updating the raw value
            mLevel = new DeviceProperty(controlName + "_Level", 31);

            // Register that we are listening for CobraNet property changes
            PropertyPublisher.Register(mLevel);
        }

        /// <summary>
        /// Gets the dB level of the control.
        /// </summary>
        /// <remarks>
        /// This level reads from: -40 to 40 dB
        /// </remarks>
        public virtual double Level
        {
            // Readings come only from device updates; this control has no setter.
            get
            {
                double level = CobraNetConversions.MeterRmsFromCobraNetValue(mLevel.DoubleValue);

                // Values below -40 dB are clamped to -40 at the bottom of the range; high values
                // are not clamped.
                return level < -40.0 ? -40.0 : level;
            }
        }

        /// <summary>
        /// Used to allow inner communication regarding control updates
        /// </summary>
        /// <param name="iLevel">
        /// The raw value representation...
        /// </param>
        public void SetControlValues(int iLevel)
        {
            // Store before signalling so watchers read the new level.
            mLevel.RawValue = iLevel;
            SignalProperty("Level");
        }

        /// <summary>
        /// Force the signaling of property changes.  This should be used for initialization only.
        /// </summary>
        public override void RefreshValues()
        {
            // Signals every public property, used at startup to fill bindings.
            Type t = typeof(MeterControl);
            var properties = t.GetProperties();

            foreach (var property in properties)
            {
                SignalProperty(property.Name);
            }
        }
    }
}
