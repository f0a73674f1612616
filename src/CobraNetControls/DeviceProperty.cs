/*
 * Holds one device control value as a raw integer in fixed-point form, with FractionalBits placing
 * the binary point. The bool, double and float views all read and write that single RawValue.
 * Constructors given only a name mark the property as a string property.
 */
namespace CobraMote.CobraNetControls
{
    using System;

    public class DeviceProperty
    {
        public string ControlName;
        public int FractionalBits;
        public bool IsStringProperty;
        public string StringValue;

        public DeviceProperty()
            : this("")
        {
        }

        public DeviceProperty(int fractionalBits)
            : this("", fractionalBits)
        {
        }

        public DeviceProperty(string controlName)
        {
            this.ControlName = controlName;
            this.IsStringProperty = true;
        }

        public DeviceProperty(string controlName, int fractionalBits)
        {
            this.ControlName = controlName;
            this.FractionalBits = fractionalBits;
            this.IsStringProperty = false;
        }

        public virtual bool BoolValue
        {
            get { return this.RawValue != 0; }
            set { this.RawValue = value ? 1 : 0; }
        }

        public virtual double DoubleValue
        {
            // With 8 fractional bits, a raw 384 reads as 384 / 256 = 1.5.
            get { return ((this.RawValue) / Math.Pow(2, this.FractionalBits)); }
            set
            {
                double newVal = value * Math.Pow(2, this.FractionalBits);
                // Values above int.MaxValue clamp to it. The cast truncates, e.g. 1.3 with 2 bits
                // stores 5, which reads back as 1.25.
                this.RawValue = (newVal > int.MaxValue) ? int.MaxValue : (int)newVal;
            }
        }

        public virtual float FloatValue
        {
            get { return (float)((this.RawValue) / Math.Pow(2, this.FractionalBits)); }
            set
            {
                double newVal = value * Math.Pow(2, this.FractionalBits);
                this.RawValue = (newVal > int.MaxValue) ? int.MaxValue : (int)newVal;
            }
        }

        public virtual int RawValue { get; set; }
    }
}
