namespace CobraMote.Views
{
    /// <summary>
    /// One amplifier's workspace: monitor, gains and meters, presets, the DSP blocks of its data
    /// views and, for the Manufacturer role, the factory controls. DataContext: an AmpViewModel.
    /// </summary>
    public partial class AmpView
    {
        public AmpView()
        {
            InitializeComponent();
        }
    }
}
