/*
 * Holds the inputs for BandPass.Calculate. The constructor stores frequency, gain and filter
 * direction, and SetDefaults then fills the other fields with fixed values.
 */
using System;

namespace CobraMote.AmpControls
{
    public class BandPassSettings
    {
        public BandPassSettings(double freq, double gain, bool isHighPass)
        {
            Frequency = freq;
            Gain = gain;
            // LowPass is 1 unless isHighPass is true; Calculate compares it against 1.
            LowPass = isHighPass ? 0 : 1;
            SetDefaults();
        }


        public Single ScaleFactor { get; set; }

        public Single SampleRate { get; set; }

        public Single BlockSize { get; set; }

        public Single RampTimeConstant { get; set; }

        public Single ClipHoldTime { get; set; }

        public int MaxOrder { get; set; }

        public int LowPass { get; set; }

        public bool Bypass { get; set; }

        public double QFactor { get; set; }

        public double Frequency { get; set; }

        public double Gain { get; set; }

        public int Normalization { get; set; }

        public int CurveType { get; set; }

        public int Slope { get; set; }

        private void SetDefaults()
        {
            ScaleFactor = Single.Parse("1");
            // SampleRate and BlockSize are multiplied by ScaleFactor, so ScaleFactor must be set
            // first.
            SampleRate = Single.Parse("48000") * ScaleFactor;;
            BlockSize = Single.Parse("16") * ScaleFactor;;
            // Parsed with the invariant culture so ".075" reads as 0.075 whatever the system's
            // decimal separator.
            RampTimeConstant = Single.Parse(".075", System.Globalization.CultureInfo.InvariantCulture);
            ClipHoldTime = Single.Parse("1");
            MaxOrder = Int32.Parse("4");
            QFactor = 0.707;
            Normalization = 0;
            CurveType = 1;
            Slope = 4;
        }

    }
}
