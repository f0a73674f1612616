namespace CobraMote.Controls
{
    /// <summary>
    /// Level meter from -40 to 40 dB. DataContext: a MeterControl.
    /// </summary>
    public partial class MeterBlock
    {
        public MeterBlock()
        {
            InitializeComponent();
        }
    }
}
