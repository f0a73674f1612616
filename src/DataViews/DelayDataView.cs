/*
 * Gives a view one delay control, chosen by the name passed at construction and looked up on the
 * device on each read.
 */
namespace CobraMote.DataViews
{
    using System.Windows;
    using AmpControls;
    using CobraMoteDevice;

    public class DelayDataView : AbstractDataView
    {
        private readonly CDevice mDevice;

        public DelayDataView(CDevice device, string controlName, string displayName)
        {
            mDevice = device;
            ControlName = controlName;
            DisplayName = displayName;
        }

        /// <summary>
        /// Both visibilities are fixed at Visible, so any element bound to them is shown for every
        /// delay.
        /// </summary>
        public Visibility InvertedVisibility
        {
            get { return Visibility.Visible; }
        }

        public Visibility GainVisibility
        {
            get { return Visibility.Visible; }
        }

        private string ControlName { get; set; }

        public DspControlBase Delay
        {
            get { return mDevice[ControlName]; }
        }
    }
}
