using System.Windows;
using CobraMote.ViewModels;

namespace CobraMote.Views
{
    /// <summary>
    /// E-mail server settings and the recipient list. DataContext: an EmailViewModel. The password
    /// box starts from the stored password, so saving without typing a new one keeps it, and passes
    /// what is typed to the view model.
    /// </summary>
    public partial class EmailView
    {
        public EmailView()
        {
            InitializeComponent();
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var viewModel = e.NewValue as EmailViewModel;
            if (viewModel != null)
            {
                // Raises PasswordChanged, which hands the stored password back as the pending one.
                EmailPasswordBox.Password = viewModel.Password;
            }
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as EmailViewModel;
            if (viewModel != null)
            {
                viewModel.Password = EmailPasswordBox.Password;
            }
        }
    }
}
