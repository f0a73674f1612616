namespace CobraMote.Controls
{
    /// <summary>
    /// Band-pass (high- or low-pass) filter design: frequency, gain, Q, slope, filter type, Bessel
    /// normalisation and bypass. DataContext: a BandPassControl.
    /// </summary>
    public partial class BandPassBlock
    {
        public BandPassBlock()
        {
            InitializeComponent();
        }
    }
}
