// Stand-in for the CobraNet SDK's firmware library (CobraNet.PACNFirm): a plain replacement whose
// DSP save runs on its own clock, since the real save happens inside the amplifier.
namespace CobraNet.PACNFirm
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Starts operations on a device.
    /// </summary>
    public class Deployer
    {
        /// <summary>
        /// Starts saving the DSP settings of the device at the address and returns its status.
        /// </summary>
        public DeployStatus save_dsp_args(string ip)
        {
            return new DeployStatus(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Status of a running save: percent rises to 100 over the save's duration, then done turns 1.
    /// </summary>
    public class DeployStatus
    {
        private readonly Stopwatch mClock = Stopwatch.StartNew();
        private readonly TimeSpan mDuration;

        internal DeployStatus(TimeSpan duration)
        {
            mDuration = duration;
        }

        public int percent
        {
            get { return (int)Math.Min(100, mClock.ElapsedMilliseconds * 100 / mDuration.TotalMilliseconds); }
        }

        public int done
        {
            get { return percent >= 100 ? 1 : 0; }
        }
    }
}
