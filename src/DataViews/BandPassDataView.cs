/*
 * Gives a view one device control, chosen by the name passed at construction and looked up on the
 * device on each read, under a display name.
 */
using CobraMote.CobraMoteDevice;
using CobraMote.AmpControls;

namespace CobraMote.DataViews
{
    public class BandPassDataView : AbstractDataView
    {
        private readonly CDevice mDevice;

        public BandPassDataView(CDevice device, string controlName, string displayName)
        {
            mDevice = device;
            ControlName = controlName;
            DisplayName = displayName;
        }

        private string ControlName { get; set; }

        public DspControlBase BandPass
        {
            get { return mDevice[ControlName]; }
        }
    }
}
