namespace CobraMote.Views
{
    /// <summary>
    /// Creates or edits a device group: name, live gain, delay and standby for its members, and
    /// snapshots. DataContext: a GroupViewModel.
    /// </summary>
    public partial class GroupView
    {
        public GroupView()
        {
            InitializeComponent();
        }
    }
}
