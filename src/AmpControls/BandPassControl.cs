/*
 * Drives one band-pass filter section on a networked DSP device. Each public setter stores a user
 * value in a DeviceProperty, sends it with UpdateDevice and raises a change notification. Every
 * setter except Gain then calls SetBiQuads. SetBiQuads reads the filter settings back through the
 * public properties, has BandPass compute a coefficient array, and sends all twelve coefficients
 * to the device in one batch. The high-pass flag is fixed for the life of the instance, and
 * RefreshValues re-raises a notification for every public property.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using CobraMote.Controls;

namespace CobraMote.AmpControls
{
    public class BandPassControl : DspControlBase
    {
        /// <summary>
        /// The twelve coefficient fields form a 3×4 grid. The mA fields take row 0 of the array
        /// from BandPass.Calculate, mB row 1 and mC row 2, and the suffixes 1 to 4 stand for
        /// columns 0 to 3.
        /// </summary>
        private readonly DeviceProperty mA1;
        private readonly DeviceProperty mA2;
        private readonly DeviceProperty mA3;
        private readonly DeviceProperty mA4;
        private readonly DeviceProperty mB1;
        private readonly DeviceProperty mB2;
        private readonly DeviceProperty mB3;
        private readonly DeviceProperty mB4;
        private readonly DeviceProperty mBessel;
        private readonly DeviceProperty mBypass;
        private readonly DeviceProperty mC1;
        private readonly DeviceProperty mC2;
        private readonly DeviceProperty mC3;
        private readonly DeviceProperty mC4;
        private readonly DeviceProperty mFilterType;
        private readonly DeviceProperty mFrequency;
        private readonly DeviceProperty mGain;
        /// <summary>
        /// Set only in the constructor and passed into every coefficient calculation, so one
        /// instance never switches between high-pass and low-pass.
        /// </summary>
        private readonly bool mIsHighPass;
        private readonly DeviceProperty mOrder;
        private readonly DeviceProperty mQFactor;

        public BandPassControl(string ipAddress, string controlName, bool isHighPass)
            : base(ipAddress, controlName)
        {
            // These six names are built by the base class helper, while gain and the coefficients
            // below are built by appending a suffix to controlName directly.
            mBypass = new DeviceProperty(CreateControlName("Bypass"));
            mBessel = new DeviceProperty(CreateControlName("Bessel"));
            mFrequency = new DeviceProperty(CreateControlName("Frequency"));
            mOrder = new DeviceProperty(CreateControlName("Order"));
            mFilterType = new DeviceProperty(CreateControlName("Type"));
            mQFactor = new DeviceProperty(CreateControlName("Q"), 30);
            mGain = new DeviceProperty(controlName + "_Gain", 30);
            mA1 = new DeviceProperty(controlName + "_A1", 31);
            mA2 = new DeviceProperty(controlName + "_A2", 31);
            mA3 = new DeviceProperty(controlName + "_A3", 31);
            mA4 = new DeviceProperty(controlName + "_A4", 31);
            mB1 = new DeviceProperty(controlName + "_B1", 31);
            mB2 = new DeviceProperty(controlName + "_B2", 31);
            mB3 = new DeviceProperty(controlName + "_B3", 31);
            mB4 = new DeviceProperty(controlName + "_B4", 31);
            mC1 = new DeviceProperty(controlName + "_C1", 0);
            mC2 = new DeviceProperty(controlName + "_C2", 0);
            mC3 = new DeviceProperty(controlName + "_C3", 0);
            mC4 = new DeviceProperty(controlName + "_C4", 0);
            // All nineteen properties are registered with the publisher, in four separate groups.
            PropertyPublisher.Register(new[] { mFrequency, mGain, mA1, mA2, mA3, mA4 });
            PropertyPublisher.Register(new[] { mB1, mB2, mB3, mB4 });
            PropertyPublisher.Register(new[] { mC1, mC2, mC3, mC4 });
            PropertyPublisher.Register(new[] { mBypass, mOrder, mQFactor, mFilterType, mBessel });

            mIsHighPass = isHighPass;
        }

        #region Methods

        public virtual double Frequency
        {
            get { return mFrequency.DoubleValue; }
            set
            {
                // Skipping an unchanged value avoids both a device write and a full coefficient
                // recompute.
                if (mFrequency.DoubleValue == value) return;
                mFrequency.DoubleValue = value;
                UpdateDevice(mFrequency);
                // The setting itself goes to the device first, and the recomputed coefficients
                // follow in a second batch.
                SetBiQuads();
                SignalProperty("Frequency");
            }
        }

        public virtual double Gain
        {
            get { return CobraNetConversions.DecibleFromVoltage(mGain.DoubleValue); }
            set
            {
                // The stored value is linear, converted from dB here and back to dB in the getter.
                // A gain change is sent alone and does not recompute coefficients; the current
                // gain is picked up the next time SetBiQuads runs.
                if (mGain.DoubleValue == CobraNetConversions.DecibleToVoltage(value)) return;
                mGain.DoubleValue = CobraNetConversions.DecibleToVoltage(value);
                UpdateDevice(mGain);
                SignalProperty("Gain");
            }
        }

        public virtual int Bessel
        {
            get { return mBessel.RawValue; }
            set
            {
                if (mBessel.RawValue == value) return;
                mBessel.RawValue = value;
                UpdateDevice(mBessel);
                SetBiQuads();
                SignalProperty("Bessel");
            }
        }

        public virtual int FilterType
        {
            get { return mFilterType.RawValue; }
            set
            {
                if (mFilterType.RawValue == value) return;
                mFilterType.RawValue = value;
                UpdateDevice(mFilterType);
                SetBiQuads();
                SignalProperty("FilterType");
            }
        }

        public virtual int Slope
        {
            get { return mOrder.RawValue; }
            set
            {
                if (mOrder.RawValue == value) return;
                mOrder.RawValue = value;
                UpdateDevice(mOrder);
                SetBiQuads();
                SignalProperty("Slope");
            }
        }

        public virtual double QFactor
        {
            get { return mQFactor.FloatValue; }
            set
            {
                if (mQFactor.FloatValue == value) return;
                mQFactor.DoubleValue = value;
                UpdateDevice(mQFactor);
                SetBiQuads();
                SignalProperty("QFactor");
            }
        }

        public virtual bool Bypass
        {
            // A nonzero raw value reads as true, and the setter always stores exactly 1 or 0.
            get { return Convert.ToBoolean(mBypass.RawValue); }
            set
            {
                if (Convert.ToBoolean(mBypass.RawValue) == value) return;
                mBypass.RawValue = value ? 1 : 0;
                UpdateDevice(mBypass);
                SetBiQuads();
                SignalProperty("Bypass");
            }
        }

        /// <summary>
        /// Rebuilds the filter from the current state. Because it reads the virtual properties, a
        /// subclass override changes what goes into the calculation.
        /// </summary>
        private void SetBiQuads()
        {
            // A readable summary of every input to the calculation is written to Message before
            // the coefficients are computed.
            var message = String.Format("Freq: {0}, Gain: {1}, HighPass: {2}, Bessel: {3}, Filter Type: {4}, Slope: {5}, QFactor: {6}", Frequency, Gain, mIsHighPass, Bessel, FilterType, Slope, QFactor);
            Message.StringSet(message);

            // MaxOrder is fixed at 8 for every calculation. QFactor is taken straight from the
            // stored float rather than through the property getter.
            var bpSetting = new BandPassSettings(Frequency, Gain, mIsHighPass) { Normalization = Bessel, CurveType = FilterType, Slope = Slope, MaxOrder = 8, QFactor = mQFactor.FloatValue, Bypass = Bypass };

            var bandPass = new BandPass();
            var biQuads = bandPass.Calculate(bpSetting);

            // Each array cell is copied into its matching property. For example, biQuads[1, 2]
            // becomes mB3.
            mA1.DoubleValue = biQuads[0, 0];
            mA2.DoubleValue = biQuads[0, 1];
            mA3.DoubleValue = biQuads[0, 2];
            mA4.DoubleValue = biQuads[0, 3];
            mB1.DoubleValue = biQuads[1, 0];
            mB2.DoubleValue = biQuads[1, 1];
            mB3.DoubleValue = biQuads[1, 2];
            mB4.DoubleValue = biQuads[1, 3];
            mC1.DoubleValue = biQuads[2, 0];
            mC2.DoubleValue = biQuads[2, 1];
            mC3.DoubleValue = biQuads[2, 2];
            mC4.DoubleValue = biQuads[2, 3];

            // The coefficients are sent together through one UpdateDevice call rather than twelve
            // separate ones.
            UpdateDevice(GetControlValues());
        }

        /// <summary>
        /// Collects the coefficients in A1..A4, B1..B4, C1..C4 order, which is the order they are
        /// sent in.
        /// </summary>
        private CobraNetControlValues GetControlValues()
        {
            var values = new CobraNetControlValues();

            values.AddValues(mA1);
            values.AddValues(mA2);
            values.AddValues(mA3);
            values.AddValues(mA4);
            values.AddValues(mB1);
            values.AddValues(mB2);
            values.AddValues(mB3);
            values.AddValues(mB4);
            values.AddValues(mC1);
            values.AddValues(mC2);
            values.AddValues(mC3);
            values.AddValues(mC4);

            return values;
        }

        #endregion

        public override XElement GetControlPreset()
        {
            throw new NotImplementedException();
        }

        public override void RefreshValues()
        {
            // Reflection returns every public property of the class, including inherited ones, so
            // each name is signalled even if it is read-only or unchanged.
            var type = typeof(BandPassControl);
            var propertyInfos = type.GetProperties();

            foreach (var propertyInfo in propertyInfos)
            {
                SignalProperty(propertyInfo.Name);
            }
        }
    }
}
