/*
 * Static pairs of conversions between the units shown in the controls (milliseconds, ratios,
 * decibels, hertz, octaves) and raw CobraNet values, each From function inverting its To partner.
 * Time constants use a rate of sampleRate / BlockSize. The parametric and shelf functions build
 * filter terms from frequency, gain and bandwidth. For cuts, the From side divides out the gain
 * that the To side multiplied in, so a round trip needs the same decibel value on both sides.
 */
using System;

namespace CobraMote.CobraNetControls
{
    public sealed class CobraNetConversions
    {
        private const int BlockSize = 16;
        private const int DelayScale = 100;
        private const double TwoPi = 2 * Math.PI;
        /// <summary>
        /// 20 + 10·log10(2) + 20·log10(16) ≈ 20 + 3.01 + 24.08 = 47.09 dB, added to every meter
        /// reading.
        /// </summary>
        private static readonly double MeterOffset = 20 + (10 * Math.Log10(2)) + (20 * Math.Log10(BlockSize));

        public static double CompressorAttackFromCobraNet(double cobraNetValue, int sampleRateValue)
        {
            // Integer division: 48000 Hz gives 3000, and 44100 Hz gives 2756 with the fraction
            // dropped. Dividing Math.Log by ln(2.71828183), which is about 1, leaves the natural
            // log.
            int divider = sampleRateValue / BlockSize;
            return -((1 / ((Math.Log(1 - cobraNetValue) / Math.Log(2.71828183)) * divider)) * 1000);
        }

        public static double CompressorAttackToCobraNet(double attackValue, int sampleRateValue)
        {
            int divider = sampleRateValue / BlockSize;
            // Example: 10 ms at 48000 Hz gives 1 - exp(-1/30) ≈ 0.03278, and
            // CompressorAttackFromCobraNet turns -1/(ln(0.96722)·3000)·1000 back into 10.
            return 1 - (Math.Exp(-1 / ((attackValue / 1000) * divider)));
        }

        public static double CompressorRatioFromCobraNet(double cobraNetValue)
        {
            // Rounds to a whole ratio. Ratio 4 is stored as 1/4 - 1 = -0.75, and 1/(-0.75 + 1)
            // gives 4 back.
            return Math.Round(1 / (cobraNetValue + 1), 0);
        }

        public static double CompressorRatioToCobraNet(double ratioValue)
        {
            return (1 / ratioValue) - 1;
        }

        public static double CompressorReductionFromCobraNet(double cobraNetValue)
        {
            // Zero would give negative infinity from Log10, so it is reported as 0 dB.
            return cobraNetValue != 0 ? 20 * Math.Log10(cobraNetValue) : 0;
        }

        public static double CompressorReleaseFromCobraNet(double cobraNetValue, int sampleRateValue)
        {
            // Same formula as the attack conversion.
            int divider = sampleRateValue / BlockSize;
            return -((1 / ((Math.Log(1 - cobraNetValue) / Math.Log(2.71828183)) * divider)) * 1000);
        }

        public static double CompressorReleaseToCobraNet(double releaseValue, int sampleRateValue)
        {
            int divider = sampleRateValue / BlockSize;
            return 1 - (Math.Exp(-1 / ((releaseValue / 1000) * divider)));
        }

        public static double DecibleFromVoltage(double voltageValue)
        {
            // Rounded to 0.1 dB. Zero volts gives -Infinity from Log10 and is reported as 0.
            double value = Math.Round(Math.Log10(voltageValue) * 20, 1);

            return double.IsInfinity(value) ? 0 : value;
        }

        public static double DecibleToCelsius(double decibleValue)
        {
            return decibleValue;
        }

        public static double DecibleToVoltage(double decibleValue)
        {
            return Math.Pow(10, decibleValue / 20);
        }

        public static double DelayFromCobraNet(double cobraNetValue, int sampleRateValue)
        {
            return (cobraNetValue - 0.5d) / (sampleRateValue * 0.001);
        }

        public static double DelayToCobraNet(double delayValue, int sampleRateValue)
        {
            // Example: 3 ms at 48000 Hz is 3 × 48 + 0.5 = 144.5, which DelayFromCobraNet maps back
            // to 3.
            return (delayValue * (sampleRateValue * 0.001)) + 0.5d;
        }

        public static double MeterPeakFromCobraNetValue(double cobraNetValue)
        {
            // A raw 1 reads 47.1. Zero returns negative infinity.
            return Math.Round(MeterOffset + (20 * Math.Log10(cobraNetValue)), 1);
        }

        public static double MeterRmsFromCobraNetValue(double cobraNetValue)
        {
            // Uses 10·log10 where the peak meter uses 20·log10, with the same offset.
            return Math.Round(MeterOffset + (10 * Math.Log10(cobraNetValue)), 1);
        }

        public static double ParametricAmplitudeFromCobraNet(double cobraNetValue, int sampleRateValue)
        {
            // Decodes the cos(omega) written by ParametricFrequencyToCobraNet: acos gives omega,
            // and omega × rate / 2π gives hertz. At 48000 Hz, 0.99144 gives 1000.
            return Math.Round((Math.Acos(cobraNetValue) * sampleRateValue) / TwoPi, 0);
        }

        public static double ParametricAmplitudeToCobraNet(double frequencyValue, double bandWidthValue, double decibleValue, int sampleRateValue)
        {
            double omegaValue = (TwoPi * frequencyValue) / sampleRateValue;
            double sinValue = Math.Sin(omegaValue);
            double cosValue = Math.Cos(omegaValue);
            double linearGain = Math.Pow(10, decibleValue / 20);
            double tempValue = Math.Pow(2, bandWidthValue / 2);
            // Bandwidth b becomes 2^(b/2)/(2^b - 1), e.g. 1 octave gives 1.414. The variable is
            // then reused for the coefficient term.
            tempValue = tempValue / ((tempValue * tempValue) - 1);
            double alphaValue = omegaValue * (Math.Sqrt((4 * tempValue * tempValue) + 1) - 1) / (tempValue + tempValue);
            tempValue = Math.Sin(alphaValue) * sinValue / (2 * (Math.Cos(alphaValue) - cosValue));

            if (decibleValue < 0)
            {
                tempValue *= linearGain;
            }

            // Returns (2t - sinω)/(2t + sinω). ParametricBandWidthFromCobraNet solves this back as
            // t = (a·sinω + sinω)/(2 - 2a).
            return (2 * tempValue - sinValue) / ((2 * tempValue) + sinValue);
        }

        public static double ParametricBandWidthFromCobraNet(
            double frequencyValue,
            double amplitudeRawValue,
            double decibleValue,
            int sampleRateValue)
        {
            double omegaValue = TwoPi * frequencyValue / sampleRateValue;
            double sinValue = Math.Sin(omegaValue);
            double linearGain = Math.Pow(10, decibleValue / 20);
            double cosValue = Math.Cos(omegaValue);
            double betaRaw = ((amplitudeRawValue * sinValue) + sinValue) / ((2 - (2 * amplitudeRawValue)));

            if (decibleValue < 0)
            {
                betaRaw /= linearGain;
            }

            double betaValue = (2 * betaRaw);
            // Solves 2β·cosα - sinω·sinα = 2β·cosω for alpha by writing the left side as R·cos(α +
            // φ), with φ = atan(sinω / 2β).
            double acosValue = Math.Acos((betaRaw * cosValue) * 2 / (Math.Sqrt((Math.Pow(betaValue, 2) + Math.Pow(sinValue, 2)))));
            double atanValue = Math.Atan(sinValue / betaValue);
            double alphaValue = acosValue - atanValue;
            // Reverses the alpha step to recover 2^(b/2)/(2^b - 1). lnValue, the positive root of
            // the quadratic, recovers 2^(b/2), so 2·log2 gives octaves.
            double temp = (omegaValue * alphaValue) / ((omegaValue * omegaValue) - (alphaValue * alphaValue));
            double f1Value = Math.Sqrt((1.0d + 4.0d * (temp * temp)));
            double lnValue = ((1.0d + f1Value) / (2.0d * temp));
            double value = 2 * (Math.Log(lnValue) / Math.Log(2));
            // Capped at 3 octaves before rounding to 0.1.
            double result = value > 3.0 ? 3.0 : value;

            return Math.Round(result, 1);
        }

        /// <summary>
        /// Returns cos(omega), the value that ParametricAmplitudeFromCobraNet decodes back to Hz.
        /// </summary>
        public static double ParametricFrequencyToCobraNet(double frequencyValue, double sampleRateValue)
        {
            return Math.Cos((TwoPi * frequencyValue) / sampleRateValue);
        }

        public static double PinkDecibleFromCobraNetValue(double cobraNetValue)
        {
            // PinkDecibleToCobraNetValue inverts this exactly. Only the 0.1 dB rounding here keeps
            // a round trip from being exact.
            return Math.Round((Math.Log10(cobraNetValue * BlockSize) * 20 + 23.0103), 1);
        }

        public static double PinkDecibleToCobraNetValue(double decibleValue)
        {
            return (Math.Pow(10, (decibleValue - 23.0103) / 20)) / BlockSize;
        }

        public static double ShelfFrequencyFromAmplitude(double decibleValue, double cobraNetValue, int sampleRateValue, bool isLowShelf)
        {
            // Inverts c = (t - 1)/(t + 1) from ShelfFrequencyToAmplitude as t = (1 + c)/(1 - c).
            double tanHalfOmega = (1 + cobraNetValue) / (1 - cobraNetValue);
            double linearGain = Math.Pow(10, decibleValue / 20);

            // Gain applies only for cuts, in the opposite direction to ShelfFrequencyToAmplitude,
            // so the decibel value and shelf type must match on both sides.
            if (linearGain < 1)
            {
                if (isLowShelf)
                {
                    tanHalfOmega = tanHalfOmega * linearGain;
                }
                else
                {
                    tanHalfOmega = tanHalfOmega / linearGain;
                }
            }

            double omegaValue = Math.Atan(tanHalfOmega) * 2;

            return Math.Round((omegaValue * sampleRateValue) / TwoPi, 0);
        }

        public static double ShelfFrequencyToAmplitude(double decibleValue, double frequencyValue, int sampleRateValue, bool isLowShelf)
        {
            double omegaValue = (TwoPi * frequencyValue) / sampleRateValue;
            double tanHalfOmega = Math.Tan(omegaValue / 2);
            double linearGain = Math.Pow(10, decibleValue / 20);

            if (linearGain < 1)
            {
                if (isLowShelf)
                {
                    tanHalfOmega = tanHalfOmega / linearGain;
                }
                else
                {
                    tanHalfOmega = tanHalfOmega * linearGain;
                }
            }

            // Example: 1000 Hz at 48000 Hz with 0 dB gives tan(0.06545) ≈ 0.06554, so (0.06554 -
            // 1)/(0.06554 + 1) ≈ -0.877.
            return (tanHalfOmega - 1) / (tanHalfOmega + 1);
        }

        public static double SineDecibleFromCobraNetValue(double cobraNetValue)
        {
            // Raw sine levels are negative, so the value is negated before the log. Example:
            // -0.0625 gives log10(1)·20 + 20 = 20 dB.
            return Math.Round((Math.Log10(-cobraNetValue * BlockSize) * 20 + 20), 1);
        }

        public static double SineDecibleToCobraNetValue(double sineDecibleValue)
        {
            return -(Math.Pow(10, (sineDecibleValue - 20) / 20)) / BlockSize;
        }

        public static double SineOmegaFromFrequency(double frequencyValue, int sampleRateValue)
        {
            // Frequency as a fraction of half the sample rate: 1000 Hz at 48000 Hz gives 0.04167.
            return (2 * frequencyValue) / sampleRateValue;
        }

        public static double SineOmegaToFrequency(double omegaValue, int sampleRateValue)
        {
            return Math.Round((omegaValue * sampleRateValue) / 2, 0);
        }

        public static double VoltageScaling(double inputMeter, double outputMeter)
        {
            // Outputs at or below -10 dB return the fixed value -10 instead of a ratio. Otherwise
            // the result is the linear output/input ratio, e.g. 6 dB over 0 dB gives about 2.0.
            if (outputMeter <= -10)
            {
                return -10;
            }

            var outVolts = DecibleToVoltage(outputMeter);
            var holdInVolts = DecibleToVoltage(inputMeter);

            return outVolts / holdInVolts;
        }
    }
}
