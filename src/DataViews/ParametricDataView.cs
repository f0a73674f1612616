/*
 * Gives a view one parametric control, chosen by the name passed at construction and looked up on
 * the device on each read.
 */
using CobraMote.AmpControls;
using CobraMote.CobraMoteDevice;

namespace CobraMote.DataViews
{
    public class ParametricDataView : AbstractDataView
    {
        private readonly CDevice mDevice;

        public ParametricDataView(CDevice device, string controlName, string displayName)
        {
            mDevice = device;
            ControlName = controlName;
            DisplayName = displayName;
        }

        private string ControlName { get; set; }

        public DspControlBase Parametric
        {
            get { return mDevice[ControlName]; }
        }
    }
}
