namespace CobraMote.Controls
{
    /// <summary>
    /// Pink noise test tone: level. DataContext: a PinkNoiseControl.
    /// </summary>
    public partial class PinkNoiseBlock
    {
        public PinkNoiseBlock()
        {
            InitializeComponent();
        }
    }
}
