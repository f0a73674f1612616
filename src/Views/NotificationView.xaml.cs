namespace CobraMote.Views
{
    /// <summary>
    /// Alert settings: which alerts are sent by e-mail, their thresholds and the minutes between
    /// mails. DataContext: a NotificationViewModel.
    /// </summary>
    public partial class NotificationView
    {
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}
