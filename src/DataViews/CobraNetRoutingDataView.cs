/*
 * Backs the CobraNet routing view. It lists the SampleRate and DeviceInput enum names for
 * selection lists and exposes the device's global CobraNet control and eight CobraNet output
 * controls. Each control is looked up on the device by a fixed name on every read.
 */
namespace CobraMote.DataViews
{
    using System;
    using System.Collections.Generic;
    using AmpControls;
    using CobraNet;
    using CobraMoteDevice;

    public class CobraNetRoutingDataView : AbstractDataView
    {
        private readonly CDevice mDevice;

        public CobraNetRoutingDataView(CDevice device)
        {
            mDevice = device;
            DisplayName = "CobraNet Routing";
        }

        public IEnumerable<string> SampleRates
        {
            // Enum.GetNames orders names by their underlying values, so list order follows the
            // enum.
            get { return Enum.GetNames(typeof (SampleRate)); }
        }

        public IEnumerable<string> DeviceInputs
        {
            get { return Enum.GetNames(typeof (DeviceInput)); }
        }

        public DspControlBase GlobalCobraNet
        {
            get { return mDevice["GlobalCobraNet"]; }
        }

        /// <summary>
        /// Output1 to Output8 read the controls whose names end in the same number.
        /// </summary>
        public DspControlBase Output1
        {
            get { return mDevice["CobraNetOutput1"]; }
        }

        public DspControlBase Output2
        {
            get { return mDevice["CobraNetOutput2"]; }
        }

        public DspControlBase Output3
        {
            get { return mDevice["CobraNetOutput3"]; }
        }

        public DspControlBase Output4
        {
            get { return mDevice["CobraNetOutput4"]; }
        }

        public DspControlBase Output5
        {
            get { return mDevice["CobraNetOutput5"]; }
        }

        public DspControlBase Output6
        {
            get { return mDevice["CobraNetOutput6"]; }
        }

        public DspControlBase Output7
        {
            get { return mDevice["CobraNetOutput7"]; }
        }

        public DspControlBase Output8
        {
            get { return mDevice["CobraNetOutput8"]; }
        }
    }
}
