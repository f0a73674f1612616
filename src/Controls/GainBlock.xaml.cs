namespace CobraMote.Controls
{
    /// <summary>
    /// Gain stage: gain in dB, mute, polarity and the clip lamp. DataContext: a GainControl.
    /// </summary>
    public partial class GainBlock
    {
        public GainBlock()
        {
            InitializeComponent();
        }
    }
}
