namespace CobraMote.Controls
{
    /// <summary>
    /// The unit's CobraNet identity and bundles: name, location, transmitter and receiver bundles
    /// with their activity lamps. DataContext: a CobraNetControl.
    /// </summary>
    public partial class CobraNetBlock
    {
        public CobraNetBlock()
        {
            InitializeComponent();
        }
    }
}
