using System;
using System.Collections.Generic;

namespace CobraMote.CobraNet
{
    public sealed class DspControlMap
    {
        public DspControlMap()
        {
            Devices = new List<Device>();
        }

        public List<Device> Devices { get; set; }

        /// <summary>
        /// One device entry from the DSP control map, holding the coefficient descriptions listed
        /// for it.
        /// </summary>
        public sealed class Device
        {
            public Device()
            {
                Coefficients = new List<Coefficient>();
            }

            public int DeviceID { get; set; }

            public string DeviceTitle { get; set; }

            public string DeviceType { get; set; }

            public string DevicePath { get; set; }

            public List<Coefficient> Coefficients { get; set; }

            #region Nested type: Coefficient

            /// <summary>
            /// Describes where a coefficient lives and how it is encoded: offset, signedness,
            /// fixed-point fraction bits and SNMP OID.
            /// </summary>
            public class Coefficient
            {
                /// <summary>
                /// The mapper gives ReadWrite only for the exact text "RW"; any other mode becomes
                /// ReadOnly.
                /// </summary>
                public enum AccessMode
                {
                    /// <summary>Represents a read/write access mode.</summary>
                    ReadWrite = 0,
                    /// <summary>Represents a read only access mode.</summary>
                    ReadOnly = 1
                }

                /// <summary>
                /// Gets or sets the name.
                /// </summary>
                /// <value>The name.</value>
                public virtual String Name { get; set; }

                /// <summary>
                /// Gets or sets the offset.
                /// </summary>
                /// <value>The offset.</value>
                public virtual Int32 Offset { get; set; }

                /// <summary>
                /// Gets or sets the mode.
                /// </summary>
                /// <value>The mode.</value>
                public virtual AccessMode Mode { get; set; }

                /// <summary>
                /// Gets or sets a value indicating whether this <see cref="Coefficient"/> is signed.
                /// </summary>
                /// <value><c>true</c> if signed; otherwise, <c>false</c>.</value>
                public virtual Boolean Signed { get; set; }

                /// <summary>
                /// Gets or sets the fractional bits.
                /// </summary>
                /// <value>The fractional bits.</value>
                public virtual int FractionalBits { get; set; }

                /// <summary>
                /// Gets or sets the OID.
                /// </summary>
                /// <value>The OID.</value>
                public virtual String Oid { get; set; }
            }

            #endregion
        }
    }
}
