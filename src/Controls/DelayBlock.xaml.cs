namespace CobraMote.Controls
{
    /// <summary>
    /// Delay tap: delay time, its maximum and the clip lamp. DataContext: a DelayControl.
    /// </summary>
    public partial class DelayBlock
    {
        public DelayBlock()
        {
            InitializeComponent();
        }
    }
}
