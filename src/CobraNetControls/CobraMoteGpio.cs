/*
 * Wraps a 32-bit GPIO register value as a bit array and exposes named bits as typed properties.
 * Assigning ReadValue replaces every bit from the integer; the Set methods and the ProgramSelect
 * setter change single bits; WriteValue packs the current bits back into an integer. ReadValue
 * itself is not updated by bit changes, so after a SetBit it still returns the last assigned
 * integer while WriteValue reflects the change.
 */
using System;
using System.Collections;
using CobraMote.CobraMoteDevice;
using CobraMote.CobraNet;

namespace CobraMote.CobraNetControls
{
    public class CobraMoteGpio
    {
        private int mReadValue;
        /// <summary>
        /// Starts with all bits clear until ReadValue is assigned. Each bit is indexed by the
        /// integer value of a GpioBit.
        /// </summary>
        private BitArray mReadValueArray = new BitArray(32);

        public virtual bool ClipDetect
        {
            get { return GetBit(CobraNet.GpioBit.Bit19); }
        }

        /// <summary>
        /// Bit9 and Bit8 form a two-bit code: 00 gives channel one, 01 channel two, 10 channel
        /// three and 11 temperature. SetMuxMode writes the same code.
        /// </summary>
        public virtual MuxMode MuxMode
        {
            get
            {
                if (GetBit(CobraNet.GpioBit.Bit9))
                {
                    return GetBit(CobraNet.GpioBit.Bit8) ? MuxMode.Temperature : MuxMode.ChannelThreeCurrent;
                }
                
                return GetBit(CobraNet.GpioBit.Bit8) ? MuxMode.ChannelTwoCurrent : MuxMode.ChannelOneCurrent;
            }
        }

        public virtual bool ProgramSelect
        {
            get { return GetBit(CobraNet.GpioBit.Bit20); }
            set { SetBit(CobraNet.GpioBit.Bit20, value); }
        }

        /// <summary>
        /// Inverted: Protect is true when Bit24 is clear.
        /// </summary>
        public virtual bool Protect
        {
            get { return !GetBit(CobraNet.GpioBit.Bit24); }
        }

        public virtual int ReadValue
        {
            get { return mReadValue; }
            set
            {
                mReadValue = value;
                // Bit changes made before this assignment are discarded, because the array is
                // rebuilt from the new integer.
                SetReadValueArray();
            }
        }

        public virtual SampleRate SampleRate
        {
            // Only the pattern with all three bits set reads as 96K. Every other combination,
            // including the 1,0,0 written by SetSampleRate for 48K, reads as 48K.
            get
            {
                if (GetBit(CobraNet.GpioBit.Bit2) && GetBit(CobraNet.GpioBit.Bit1) && GetBit(CobraNet.GpioBit.Bit0))
                {
                    return SampleRate.SampleRate96K;
                }
                return SampleRate.SampleRate48K;
            }
        }

        public virtual bool StandbyChannel1
        {
            get { return GetBit(CobraNet.GpioBit.Bit28); }
        }

        public virtual bool StandbyChannel2
        {
            get { return GetBit(CobraNet.GpioBit.Bit29); }
        }

        public virtual bool StandbyChannel3
        {
            get { return GetBit(CobraNet.GpioBit.Bit30); }
        }

        public virtual int WriteValue
        {
            get
            {
                // BitArray.CopyTo packs 8 bits per byte, so 32 bits fill the first 4 bytes and
                // ToInt32 reads just those. The rest of the buffer stays zero.
                var bytes = new byte[32];
                mReadValueArray.CopyTo(bytes, 0);
                return BitConverter.ToInt32(bytes, 0);
            }
        }

        public void SetMuxMode(MuxMode muxMode)
        {
            // A value outside the four cases leaves both bits unchanged.
            switch (muxMode)
            {
                case MuxMode.ChannelOneCurrent:
                    SetBit(CobraNet.GpioBit.Bit9, false);
                    SetBit(CobraNet.GpioBit.Bit8, false);
                    break;
                case MuxMode.ChannelTwoCurrent:
                    SetBit(CobraNet.GpioBit.Bit9, false);
                    SetBit(CobraNet.GpioBit.Bit8, true);
                    break;
                case MuxMode.ChannelThreeCurrent:
                    SetBit(CobraNet.GpioBit.Bit9, true);
                    SetBit(CobraNet.GpioBit.Bit8, false);
                    break;
                case MuxMode.Temperature:
                    SetBit(CobraNet.GpioBit.Bit9, true);
                    SetBit(CobraNet.GpioBit.Bit8, true);
                    break;
            }
        }

        public void SetSampleRate(SampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case SampleRate.SampleRate48K:
                    SetBit(CobraNet.GpioBit.Bit2, true);
                    SetBit(CobraNet.GpioBit.Bit1, false);
                    SetBit(CobraNet.GpioBit.Bit0, false);
                    break;
                case SampleRate.SampleRate96K:
                    SetBit(CobraNet.GpioBit.Bit2, true);
                    SetBit(CobraNet.GpioBit.Bit1, true);
                    SetBit(CobraNet.GpioBit.Bit0, true);
                    break;
            }
        }

        /// <summary>
        /// The state argument is used only for the single-channel cases. NoStandby clears all three
        /// bits and All sets them regardless of state.
        /// </summary>
        public void SetStandbyMode(StandbyMode standByMode, bool state)
        {
            switch (standByMode)
            {
                case StandbyMode.NoStandby:
                    SetBit(CobraNet.GpioBit.Bit30, false);
                    SetBit(CobraNet.GpioBit.Bit29, false);
                    SetBit(CobraNet.GpioBit.Bit28, false);
                    break;
                case StandbyMode.Channel1:
                    SetBit(CobraNet.GpioBit.Bit28, state);
                    break;
                case StandbyMode.Channel2:
                    SetBit(CobraNet.GpioBit.Bit29, state);
                    break;
                case StandbyMode.Channel3:
                    SetBit(CobraNet.GpioBit.Bit30, state);
                    break;
                case StandbyMode.All:
                    SetBit(CobraNet.GpioBit.Bit30, true);
                    SetBit(CobraNet.GpioBit.Bit29, true);
                    SetBit(CobraNet.GpioBit.Bit28, true);
                    break;
            }
        }

        private bool GetBit(GpioBit bit)
        {
            lock (mReadValueArray)
            {
                return mReadValueArray.Get((int) bit);
            }
        }

        private void SetBit(GpioBit bit, bool bitState)
        {
            lock (mReadValueArray)
            {
                mReadValueArray.Set((int) bit, bitState);
            }
        }

        private void SetReadValueArray()
        {
            lock (mReadValueArray)
            {
                // The bytes come from BitConverter in machine byte order. On a little-endian
                // machine array index n is bit n of the integer, so a ReadValue of 5 sets indices
                // 0 and 2.
                mReadValueArray = new BitArray(BitConverter.GetBytes(ReadValue));
            }
        }
    }
}
