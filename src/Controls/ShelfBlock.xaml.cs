namespace CobraMote.Controls
{
    /// <summary>
    /// Low or high shelf filter: corner frequency, gain and the clip lamp. DataContext: a ShelfControl.
    /// </summary>
    public partial class ShelfBlock
    {
        public ShelfBlock()
        {
            InitializeComponent();
        }
    }
}
