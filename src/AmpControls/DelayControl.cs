/*
 * Controls one tap of a multi-tap delay. The tap number picks which named delay, gain and clip
 * properties the instance reads and writes. Delay is converted to and from device values using the
 * sample rate. Gain is stored as a signed linear value, where the sign is the Inverted flag and
 * the magnitude is converted to and from dB. Clip status from the device is throttled to one
 * update per 500 ms.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using CobraMote.Controls;

namespace CobraMote.AmpControls
{
    public sealed class DelayControl : DspControlBase
    {
        private readonly DeviceProperty mClip;
        private readonly DeviceProperty mDelay;
        private readonly DeviceProperty mGain;
        /// <summary>
        /// Stored for callers to read. The Delay setter in this class does not clamp to it.
        /// </summary>
        private readonly double mMaximumDelay;
        private int mSampleRate;
        private DateTime mLastRead = DateTime.Now;

        public DelayControl(string ipAddress, string controlName, double maxDelay, int tapNumber) : base(ipAddress, controlName)
        {
            mMaximumDelay = maxDelay;

            // Taps 2 and 3 get their own suffixes. Any other number, including 0, negatives or 4
            // and above, falls back to tap 1.
            switch (tapNumber)
            {
                case 2:
                    mGain = new DeviceProperty(controlName + "_Gain2", 29);
                    mDelay = new DeviceProperty(controlName + "_Delay2", 0);
                    mClip = new DeviceProperty(controlName + "_Clip2", 0);
                    break;
                case 3:
                    mGain = new DeviceProperty(controlName + "_Gain3", 29);
                    mDelay = new DeviceProperty(controlName + "_Delay3", 0);
                    mClip = new DeviceProperty(controlName + "_Clip3", 0);
                    break;
                default:
                    mGain = new DeviceProperty(controlName + "_Gain1", 29);
                    mDelay = new DeviceProperty(controlName + "_Delay1", 0);
                    mClip = new DeviceProperty(controlName + "_Clip1", 0);
                    break;
            }

            mSampleRate = 48000;
            PropertyPublisher.Register(new[] { mDelay, mGain, mClip });
        }

        #region Properties

        public double MaximumDelay
        {
            get { return mMaximumDelay; }
        }

        public Boolean Clip
        {
            get { return mClip.BoolValue; }
        }

        public double Delay
        {
            get { return CobraNetConversions.DelayFromCobraNet(mDelay.DoubleValue, mSampleRate); }
            set
            {
                if (mDelay.DoubleValue == CobraNetConversions.DelayToCobraNet(value, mSampleRate)) return;
                mDelay.DoubleValue = CobraNetConversions.DelayToCobraNet(value, mSampleRate);
                UpdateDevice(mDelay);
                SignalProperty("Delay");
            }
        }

        public double Gain
        {
            get
            {
                // The stored value is multiplied by its own sign, so an inverted gain of -0.5
                // becomes 0.5 before the dB conversion.
                var tempGain = mGain.DoubleValue * GetInvertedValue();
                return CobraNetConversions.DecibleFromVoltage(tempGain);
            }
            set
            {
                // The current sign is applied to the new magnitude, so setting a level keeps an
                // existing inversion.
                var tempGain = CobraNetConversions.DecibleToVoltage(value) * GetInvertedValue();
                if (mGain.DoubleValue == tempGain) return;
                mGain.DoubleValue = tempGain;
                // Gain and Inverted share one stored value, so both are signalled together.
                UpdateGain();
            }
        }

        public Boolean Inverted
        {
            get { return mGain.DoubleValue < 0; }
            // Flips the sign of the gain only when the value differs from the current state. When
            // the gain is 0, flipping it has no effect, so Inverted stays false.
            set
            {
                if (value == Inverted) return;
                mGain.DoubleValue = mGain.DoubleValue * -1;
                UpdateGain();
            }
        }

        public int SampleRate
        {
            get { return mSampleRate; }
            set { mSampleRate = value; }
        }

        #endregion

        /// <summary>
        /// Returns a value of -1 if the gain is inverted. Otherwise it returns 1.
        /// </summary>
        private double GetInvertedValue()
        {
            if (mGain.DoubleValue < 0)
                return -1;
            return 1;
        }

        private void UpdateGain()
        {
            UpdateDevice(mGain);
            SignalProperty(new[] { "Gain", "Inverted" });
        }

        public override XElement GetControlPreset()
        {
            // Only the delay time goes into the preset. Gain and inversion are not saved.
            return new XElement("dsp_element",
                                new XAttribute("title", ControlName),
                                new XAttribute("type", "Delay"),
                                new XComment("The delay time in milliseconds."),
                                new XElement("delay", Delay));
        }

        public void SetControlStatus(int iClip)
        {
            // Updates arriving within 500 ms of the last accepted one are discarded, and the
            // boundary itself counts as too soon.
            if (DateTime.Now <= mLastRead.AddMilliseconds(500))
                return;
            mLastRead = DateTime.Now;

            mClip.RawValue = iClip;
            SignalProperty("Clip");
        }

        public void SetControlValues(int iValue)
        {
            // Only the delay is loaded here. Gain and clip are left unchanged.
            mDelay.RawValue = iValue;
            SignalProperty("Delay");
        }

        public override void RefreshValues()
        {
            // Signals every public property name, including MaximumDelay and SampleRate, which
            // never change on their own.
            var type = typeof(DelayControl);
            var propertyInfos = type.GetProperties();

            foreach (var propertyInfo in propertyInfos)
            {
                SignalProperty(propertyInfo.Name);
            }
        }
    }
}
