/*
 * Backs the input routing view. It lists the DspInput and DeviceInput enum names, enables channels
 * by device model, and exposes the DSP, three amplifier and XLR output controls, each looked up on
 * the device by fixed name when read.
 */
namespace CobraMote.DataViews
{
    using System;
    using System.Collections.Generic;
    using CobraMoteDevice;
    using AmpControls;

    public class RoutingDataView : AbstractDataView
    {
        private readonly CDevice mDevice;

        public RoutingDataView(CDevice device)
        {
            DisplayName = "Input Routing";
            mDevice = device;
        }

        public IEnumerable<string> DspDeviceInputs
        {
            get { return Enum.GetNames(typeof (DspInput)); }
        }

        public IEnumerable<string> DeviceInputs
        {
            get { return Enum.GetNames(typeof (DeviceInput)); }
        }

        /// <summary>
        /// Channel 2 is enabled on SP2L and SP3 and channel 3 on SP2H and SP3; every other model
        /// gets false for both.
        /// </summary>
        public virtual bool EnableChannel2
        {
            get { return mDevice.DeviceModel == DeviceModel.SP2L || mDevice.DeviceModel == DeviceModel.SP3; }
        }

        public virtual bool EnableChannel3
        {
            get { return mDevice.DeviceModel == DeviceModel.SP2H || mDevice.DeviceModel == DeviceModel.SP3; }
        }

        public DspControlBase DspOutput
        {
            get { return mDevice["DspOutput"]; }
        }

        public DspControlBase Output1
        {
            get { return mDevice["AmplifierOutput1"]; }
        }

        public DspControlBase Output2
        {
            get { return mDevice["AmplifierOutput2"]; }
        }

        public DspControlBase Output3
        {
            get { return mDevice["AmplifierOutput3"]; }
        }

        public DspControlBase XlrOutput
        {
            get { return mDevice["XlrOutput"]; }
        }
    }
}
