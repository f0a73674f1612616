/*
 * Controls a gain block where mute, polarity and level all live in one signed gain property. The
 * sign is the polarity, zero means muted, and the magnitude is the level in linear form. The
 * separate mute property only holds the gain in force at the moment of muting, so unmute can
 * restore it. Because one value carries all three states, most changes signal several properties
 * at once. Clip status is throttled to one update per 200 ms.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using CobraMote.Controls;

namespace CobraMote.AmpControls
{
    public class GainControl : DspControlBase
    {
        private readonly DeviceProperty mClip;
        private readonly DeviceProperty mGain;
        private readonly DeviceProperty mMute;
        private DateTime mLastRead = DateTime.Now;

        public GainControl(string ipAddress, string controlName)
            : base(ipAddress, controlName)
        {
            mGain = new DeviceProperty(controlName + "_Gain", 29);
            // Not a flag: it stores the pre-mute gain value that unmuting restores.
            mMute = new DeviceProperty(controlName + "_Mute", 29);
            mClip = new DeviceProperty(controlName + "_Clip", 0);
            PropertyPublisher.Register(new[] { mGain, mMute, mClip });
        }

        #region Properties

        public virtual bool Clip
        {
            get { return mClip.BoolValue; }
        }

        public virtual double Gain
        {
            // Math.Abs removes the polarity sign, so the dB value is the same whichever way
            // polarity is set.
            get { return CobraNetConversions.DecibleFromVoltage(Math.Abs(mGain.DoubleValue)); }
            set
            {
                if (mGain.DoubleValue == CobraNetConversions.DecibleToVoltage(value)) return;
                // Polarity is read from the old sign before the new value is written, so an
                // inverted gain stays inverted. Writing a nonzero gain while muted also ends the
                // mute, since Mute means the stored gain is zero.
                mGain.DoubleValue = Polarity
                                        ? -CobraNetConversions.DecibleToVoltage(value)
                                        : CobraNetConversions.DecibleToVoltage(value);
                UpdateDevice(mGain);
                SignalProperty(new[] { "Gain", "Clip", "Polarity", "Mute" });
            }
        }

        public virtual bool Mute
        {
            get { return mGain.RawValue == 0; }
            set
            {
                // Setting the state it already has changes nothing, so the saved gain survives.
                if (value == Mute) return;
                if (value)
                {
                    // The current gain is saved to the device before it is zeroed, so it can be
                    // restored on unmute.
                    mMute.DoubleValue = mGain.DoubleValue;
                    UpdateDevice(mMute);
                    mGain.DoubleValue = 0;
                    UpdateDevice(mGain);
                    SignalProperty("Mute");
                }
                else
                {
                    // The saved value comes back with its sign, so polarity set before muting is
                    // restored too.
                    mGain.DoubleValue = mMute.DoubleValue;
                    UpdateDevice(mGain);
                    SignalProperty("Mute");
                }
            }
        }

        public virtual bool Polarity
        {
            get { return mGain.DoubleValue < 0; }
            set
            {
                // Polarity flips only when the value differs from the current sign, and has no
                // effect while muted because the gain is 0.
                if (value == Polarity) return;
                mGain.DoubleValue = -mGain.DoubleValue;
                UpdateDevice(mGain);
                SignalProperty(new[] { "Gain", "Polarity" });
            }
        }

        #endregion

        public override XElement GetControlPreset()
        {
            return new XElement("dsp_element",
                                new XAttribute("title", ControlName),
                                new XAttribute("type", "Gain"),
                                new XComment("The gain value in dB."),
                                new XElement("gain", Gain));
        }

        public void SetControlStatus(int iClip)
        {
            // Status calls within 200 ms of the last accepted one are dropped, not queued.
            if (DateTime.Now <= mLastRead.AddMilliseconds(200))
                return;
            mLastRead = DateTime.Now;

            mClip.RawValue = iClip;
            SignalProperty("Clip");
        }

        public void SetControlValues(int iGain, int iClip)
        {
            // The mute store is not loaded here, so a gain of zero read from the device restores
            // whatever mMute last held when unmuted.
            mGain.RawValue = iGain;
            mClip.RawValue = iClip;
            SignalProperty(new[] { "Gain", "Clip", "Polarity", "Mute" });
        }

        public override void RefreshValues()
        {
            // Signals every public property name found by reflection.
            var type = typeof(GainControl);
            var propertyInfos = type.GetProperties();

            foreach (var propertyInfo in propertyInfos)
            {
                SignalProperty(propertyInfo.Name);
            }
        }
    }
}
