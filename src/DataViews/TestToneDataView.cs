/*
 * Backs the test tone view, exposing the device's sine wave and pink noise controls, each looked
 * up by fixed name on every read.
 */
namespace CobraMote.DataViews
{
    using AmpControls;
    using CobraMoteDevice;

    public class TestToneDataView : AbstractDataView
    {
        private readonly CDevice mDevice;

        public TestToneDataView(CDevice device)
        {
            DisplayName = "Test Tone";
            mDevice = device;
        }

        public DspControlBase SineWave
        {
            get { return mDevice["SineWave"]; }
        }

        public DspControlBase PinkNoise
        {
            get { return mDevice["PinkNoise"]; }
        }
    }
}
