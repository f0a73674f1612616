namespace CobraMote.Controls
{
    /// <summary>
    /// Sine wave test tone: frequency and level. DataContext: a SineWaveControl.
    /// </summary>
    public partial class SineWaveBlock
    {
        public SineWaveBlock()
        {
            InitializeComponent();
        }
    }
}
