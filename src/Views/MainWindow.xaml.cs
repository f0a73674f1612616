using System.Windows;
using System.Windows.Controls;
using CobraMote.ViewModels;

namespace CobraMote.Views
{
    /// <summary>
    /// The main window. DataContext: a MainViewModel. The password boxes pass what is typed to the
    /// view model, since a password box's text cannot be bound.
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void OnInstallerPasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.InstallerPassword = ((PasswordBox)sender).Password;
            }
        }

        private void OnManufacturerPasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.ManufacturerPassword = ((PasswordBox)sender).Password;
            }
        }

        private void OnKioskPasswordChanged(object sender, RoutedEventArgs e)
        {
            var viewModel = DataContext as MainViewModel;
            if (viewModel != null)
            {
                viewModel.KioskPassword = ((PasswordBox)sender).Password;
            }
        }
    }
}
