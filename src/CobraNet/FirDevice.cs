/*
 * Describes a FIR device and its taps; each tap keeps a raw fixed-point integer and presents it as
 * a double. CurrentValue divides RawValue by 2^FractionalBits and passes the result through a
 * clamp built with bounds -1.0 and 1.0. Setting CurrentValue scales back up and truncates to an
 * integer. Both setters raise a change notification for CurrentValue, so bound views refresh
 * whichever side is written.
 */
using System;
using System.Collections.ObjectModel;
using CobraMote.Infrastructure;

namespace CobraMote.CobraNet
{
    public sealed class FirDevice
    {
        public FirDevice()
        {
            Taps = new ObservableCollection<Coefficient>();
        }

        public Int32 Id { get; set; }

        public String Title { get; set; }

        public String Path { get; set; }

        public ObservableCollection<Coefficient> Taps { get; set; }

        public String Name
        {
            get { return String.Format("ID: {0}, Title: {1}", Id, Title); }
        }

        #region Nested type: Coefficient

        public class Coefficient : NotifyBase, ICoefficient
        {
            readonly DoubleClamp mValueClamp;

            private Int32 mRawValue;

            public Coefficient()
            {
                mValueClamp = new DoubleClamp(-1.0, 1.0);
            }

            public virtual String Name { get; set; }

            public virtual Int32 Offset { get; set; }

            public virtual String Mode { get; set; }

            public virtual Boolean Signed { get; set; }

            public virtual Int32 FractionalBits { get; set; }

            public virtual String ShortName
            {
                get
                {
                    if (String.IsNullOrEmpty(Name))
                    {
                        return String.Empty;
                    }

                    // For example, "h_12" becomes "12"; names without that prefix are returned
                    // unchanged.
                    return Name.StartsWith("h_") ? Name.Substring(2) : Name;
                }
            }

            public virtual Double CurrentValue
            {
                // With FractionalBits 23, a RawValue of 4194304 reads as 0.5.
                get { return mValueClamp.Clamp(RawValue/Math.Pow(2, FractionalBits)); }
                set
                {
                    var val = value*Math.Pow(2, FractionalBits);
                    // The cast truncates toward zero, so 0.3 with 8 fractional bits stores 76
                    // (from 76.8). Values above Int32.MaxValue are capped there.
                    RawValue = val > Int32.MaxValue ? Int32.MaxValue : (Int32) val;
                    Signal("CurrentValue");
                }
            }

            public virtual String Oid { get; set; }

            public virtual Int32 RawValue
            {
                get { return mRawValue; }
                set
                {
                    mRawValue = value;
                    Signal("CurrentValue");
                }
            }
        }

        #endregion
    }
}
