namespace CobraMote.Controls
{
    /// <summary>
    /// Compressor: threshold, ratio, attack, release, soft knee, bypass and the live gain
    /// reduction. DataContext: a CompressorControl.
    /// </summary>
    public partial class CompressorBlock
    {
        public CompressorBlock()
        {
            InitializeComponent();
        }
    }
}
