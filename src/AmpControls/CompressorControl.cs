/*
 * Exposes a compressor block in user units, while its DeviceProperty fields keep the device's
 * encoded values. Setters encode with CobraNetConversions, send the result and signal the change.
 * Getters decode, so the fields stay in device form at all times. Attack and release conversions
 * use the SampleRate field, which is 48000 unless changed. Reduction and Region are read-only
 * meters filled by SetControlStatus, SetControlValues loads all raw values at once, and
 * GetControlPreset writes the settable values to XML.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using CobraMote.Controls;

namespace CobraMote.AmpControls
{
    public sealed class CompressorControl : DspControlBase
    {
        private readonly DeviceProperty mAttack;
        private readonly DeviceProperty mBypass;
        private readonly DeviceProperty mRatio;
        private readonly DeviceProperty mReduction;
        private readonly DeviceProperty mRegion;
        private readonly DeviceProperty mRelease;
        private readonly DeviceProperty mSoftKnee;
        private readonly DeviceProperty mThreshold;

        /// <summary>
        /// Used only when converting attack and release, so it must match the device for those
        /// values to read correctly.
        /// </summary>
        private int mSampleRate;

        public CompressorControl(string ipAddress, string controlName)
            : base(ipAddress, controlName)
        {
            mThreshold = new DeviceProperty(controlName + "_Threshold", 23);
            mSoftKnee = new DeviceProperty(controlName + "_SoftKnee", 23);
            mRatio = new DeviceProperty(controlName + "_Ratio", 31);
            mAttack = new DeviceProperty(controlName + "_Attack", 31);
            mRelease = new DeviceProperty(controlName + "_Release", 31);
            mBypass = new DeviceProperty(controlName + "_Bypass", 0);
            mRegion = new DeviceProperty(controlName + "_Region", 0);
            mReduction = new DeviceProperty(controlName + "_Reduction", 31);
            // The default rate applies until the SampleRate setter changes it.
            mSampleRate = 48000;
            PropertyPublisher.Register(new[] { mThreshold, mSoftKnee, mRatio, mAttack, mRelease, mBypass, mRegion, mReduction });
        }

        #region Properties

        public double Attack
        {
            get { return CobraNetConversions.CompressorAttackFromCobraNet(mAttack.DoubleValue, mSampleRate); }
            set
            {
                // The new value is encoded before comparing, so the test is on device values. A
                // user value that encodes to the same stored number causes no device write.
                if (mAttack.DoubleValue == CobraNetConversions.CompressorAttackToCobraNet(value, mSampleRate)) return;
                mAttack.DoubleValue = CobraNetConversions.CompressorAttackToCobraNet(value, mSampleRate);
                UpdateDevice(mAttack);
                SignalProperty("Attack");
            }
        }

        public bool Bypass
        {
            get { return mBypass.BoolValue; }
            set
            {
                if (mBypass.BoolValue == value) return;
                mBypass.BoolValue = value;
                UpdateDevice(mBypass);
                SignalProperty("Bypass");
            }
        }

        /// <summary>
        /// Ratio is converted without the sample rate, unlike attack and release.
        /// </summary>
        public double Ratio
        {
            get { return CobraNetConversions.CompressorRatioFromCobraNet(mRatio.DoubleValue); }
            set
            {
                if (mRatio.DoubleValue == CobraNetConversions.CompressorRatioToCobraNet(value)) return;
                mRatio.DoubleValue = CobraNetConversions.CompressorRatioToCobraNet(value);
                UpdateDevice(mRatio);
                SignalProperty("Ratio");
            }
        }

        /// <summary>
        /// Read-only. It changes only through SetControlStatus or SetControlValues.
        /// </summary>
        public double Reduction
        {
            get { return CobraNetConversions.CompressorReductionFromCobraNet(mReduction.DoubleValue); }
        }

        public int Region
        {
            get { return mRegion.RawValue; }
        }

        public double Release
        {
            get { return CobraNetConversions.CompressorReleaseFromCobraNet(mRelease.DoubleValue, mSampleRate); }
            set
            {
                if (mRelease.DoubleValue == CobraNetConversions.CompressorReleaseToCobraNet(value, mSampleRate)) return;
                mRelease.DoubleValue = CobraNetConversions.CompressorReleaseToCobraNet(value, mSampleRate);
                UpdateDevice(mRelease);
                SignalProperty("Release");
            }
        }

        /// <summary>
        /// Changing the rate neither resends anything nor raises a notification. Attack and Release
        /// simply decode the same stored values differently from then on.
        /// </summary>
        public int SampleRate
        {
            get { return mSampleRate; }
            set { mSampleRate = value; }
        }

        public double SoftKnee
        {
            get { return mSoftKnee.DoubleValue; }
            set
            {
                if (mSoftKnee.DoubleValue == value) return;
                mSoftKnee.DoubleValue = value;
                UpdateDevice(mSoftKnee);
                SignalProperty("SoftKnee");
            }
        }

        public double Threshold
        {
            // The getter rounds to one decimal: a stored -12.34 reads as -12.3. The setter stores
            // and compares the unrounded value.
            get { return Math.Round(mThreshold.DoubleValue, 1); }
            set
            {
                if (mThreshold.DoubleValue == value) return;
                mThreshold.DoubleValue = value;
                UpdateDevice(mThreshold);
                SignalProperty("Threshold");
            }
        }

        #endregion

        public override XElement GetControlPreset()
        {
            // Only the settable values are written, in user units. The Reduction and Region meter
            // readings are left out.
            return new XElement("dsp_element",
                                new XAttribute("title", ControlName),
                                new XAttribute("type", "Compressor"),
                                new XElement("attack", Attack),
                                new XElement("ratio", Ratio),
                                new XElement("release", Release),
                                new XElement("softknee", SoftKnee),
                                new XElement("threshold", Threshold),
                                new XElement("bypass", Bypass)
                );
        }

        /// <summary>
        /// Unlike the other controls' status methods, this one has no time throttle, so every call
        /// updates both meters and signals them.
        /// </summary>
        public void SetControlStatus(int iReduction, int iRegion)
        {
            mReduction.RawValue = iReduction;
            mRegion.RawValue = iRegion;
            SignalProperty(new[] { "Reduction", "Region" });
        }

        /// <summary>
        /// Raw device integers are written straight into the properties without conversion. The
        /// getters decode them when read, and nothing is sent back to the device.
        /// </summary>
        public void SetControlValues(int iAttack, int iRatio, int iReduction, int iRelease, int iSoftKnee, int iThreshold, int iRegion, int iBypass)
        {
            mAttack.RawValue = iAttack;
            mRatio.RawValue = iRatio;
            mReduction.RawValue = iReduction;
            mRelease.RawValue = iRelease;
            mSoftKnee.RawValue = iSoftKnee;
            mThreshold.RawValue = iThreshold;
            mRegion.RawValue = iRegion;
            mBypass.RawValue = iBypass;
            SignalProperty(new[] { "Attack", "Ratio", "Reduction", "Release", "SoftKnee", "Threshold", "Region", "Bypass" });
        }

        public override void RefreshValues()
        {
            // Every public property, including SampleRate and the meters, is signalled by name.
            var type = typeof(CompressorControl);
            var propertyInfos = type.GetProperties();

            foreach (var propertyInfo in propertyInfos)
            {
                SignalProperty(propertyInfo.Name);
            }
        }
    }
}
