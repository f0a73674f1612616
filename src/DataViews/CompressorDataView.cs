/*
 * Gives a view one compressor control, chosen by the name passed at construction and looked up on
 * the device on each read.
 */
using CobraMote.AmpControls;
using CobraMote.CobraMoteDevice;

namespace CobraMote.DataViews
{
    public class CompressorDataView : AbstractDataView
    {
        private readonly CDevice mDevice;

        public CompressorDataView(CDevice device, string controlName, string displayName)
        {
            mDevice = device;
            ControlName = controlName;
            DisplayName = displayName;
        }

        private string ControlName { get; set; }

        public DspControlBase Compressor
        {
            get { return mDevice[ControlName]; }
        }
    }
}
