namespace CobraMote.Controls
{
    /// <summary>
    /// Parametric EQ band: frequency, gain, bandwidth and the clip lamp. DataContext: a ParametricControl.
    /// </summary>
    public partial class ParametricBlock
    {
        public ParametricBlock()
        {
            InitializeComponent();
        }
    }
}
