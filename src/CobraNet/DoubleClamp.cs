using System;

namespace CobraMote.CobraNet
{
    /// <summary>
    /// Limits values to the range given at construction.
    /// </summary>
    public class DoubleClamp
    {
        private readonly double mMinimum;
        private readonly double mMaximum;

        public DoubleClamp(double minimum, double maximum)
        {
            mMinimum = minimum;
            mMaximum = maximum;
        }

        public double Clamp(double value)
        {
            return Math.Max(mMinimum, Math.Min(mMaximum, value));
        }
    }
}
