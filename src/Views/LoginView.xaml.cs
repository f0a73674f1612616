using System.Windows;
using System.Windows.Controls;
using CobraMote.ViewModels;

namespace CobraMote.Views
{
    /// <summary>
    /// The sign-in window. DataContext: a LoginViewModel. The password box passes what is typed to
    /// the view model, since a password box's text cannot be bound.
    /// </summary>
    public partial class LoginView
    {
        public LoginView()
        {
            InitializeComponent();
        }

        private void OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as LoginViewModel;
            if (viewModel != null)
            {
                viewModel.Password = ((PasswordBox)sender).Password;
            }
        }
    }
}
