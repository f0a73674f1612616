/*
 * On startup, builds the services and shows the login window, then keeps the resolved
 * IDeviceService in the static Manager field.
 */
using System.Windows;
using CobraMote.Device;
using CobraMote.Infrastructure;

namespace CobraMote
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public static IDeviceService Manager;

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            BootStrapper.Initialize();

            Manager = IoC.Resolve<IDeviceService>();
        }
    }
}
