/*
 * Starts the application by building the dependency container and then showing the login window.
 * BuildContainer registers service instances in a SimpleDependencyResolver and hands it to IoC.
 * InitializeLoginView wires view-model events to window actions, and the hide request opens the
 * main window for the chosen user mode. The main window runs modally inside that event handler, so
 * the login window closes only after the main window has closed.
 */
using System;
using System.IO;
using CobraMote.Device;
using CobraMote.Model;
using CobraMote.ViewModels;
using CobraMote.Views;
using CobraMote.CobraMoteDevice;
using CobraMote.Notification;
using CobraMote.Email;

namespace CobraMote.Infrastructure
{
    public class BootStrapper
    {
        public static void Initialize()
        {
            BuildContainer();

            InitializeLoginView();


        }

        internal static void BuildContainer()
        {
            var resolver = new SimpleDependencyResolver();
            var settings = new GlobalSettings();

            resolver.Register<ILoggerService>(new NLogLoggerService());
            resolver.Register<AbstractGlobalSettings>(settings);
            resolver.Register<IEmailUserRepository>(new EmailUserRepository());
            resolver.Register<IGroupRepository>(new GroupRepository());
            resolver.Register<INotificationConfiguration>(new NotificationConfiguration());
            // Both map file paths follow settings.CobraMoteVersion: index 0 selects the "20a"
            // files and any other value selects the "22" files.
            resolver.Register<DeviceConstants>(
                new DeviceConstants(
                    GetControlMapFilename(settings.CobraMoteVersion),
                    GetDspControlMapFilename(settings.CobraMoteVersion)));
            resolver.Register<DeviceSnmpData>(new DeviceSnmpData());

            IoC.Initialize(resolver);
            // Registered after IoC.Initialize, so the DeviceService instance is constructed while
            // IoC already holds the resolver and the registrations above.
            resolver.Register<IDeviceService>(new DeviceService());
        }

        static string GetControlMapFilename(int versionIndex)
        {
            string pieceOfName = "22";

            if (versionIndex == 0)
            {
                pieceOfName = "20a";
            }

            // For example, version 0 gives "ControlMap-20a.xml.sdf", combined with the
            // application's base directory.
            String filename = String.Format("ControlMap-{0}.xml.sdf", pieceOfName);

            return  Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
        }

        static string GetDspControlMapFilename(int versionIndex)
        {
            string pieceOfName = "22";

            if (versionIndex == 0)
            {
                pieceOfName = "20a";
            }

            String filename = String.Format("Cobramote{0}.xml", pieceOfName);

            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, filename);
        }

        static void InitializeLoginView()
        {
            var loginViewModel = new LoginViewModel();

            var login = new LoginView();

            // Declared as null first so the lambda can refer to itself and unsubscribe. Each
            // handler therefore runs at most once.
            EventHandler closeHandler = null;
            closeHandler = (sender, e) =>
            {
                loginViewModel.RequestClose -= closeHandler;

                login.Close();
            };

            EventHandler hideHandler = null;
            hideHandler = (sender, e) =>
            {
                loginViewModel.RequestHide -= hideHandler;

                login.Hide();

                // Does not return until the main window closes, because InitializeMainWindow uses
                // ShowDialog; only then does the next line run.
                InitializeMainWindow(loginViewModel.UserMode);

                // Close the login window
                loginViewModel.CloseCommand.Execute(null);
            };

            loginViewModel.RequestClose += closeHandler;
            loginViewModel.RequestHide += hideHandler;

            login.DataContext = loginViewModel;
            login.Show();
        }

        static void InitializeMainWindow(UserMode userMode)
        {
            //------------------------
            // Set up the viewmodel
            //------------------------
            var settings = IoC.Resolve<AbstractGlobalSettings>();
            var shellViewModel = new MainViewModel(userMode, settings);

            // The Close() Lambda
            var mainWindow = new MainWindow();

            EventHandler mainCloseHandler = null;
            mainCloseHandler = (sender, e) =>
            {
                shellViewModel.RequestClose -= mainCloseHandler;

                mainWindow.Close();
            };

            // Publish the close() event.
            shellViewModel.RequestClose += mainCloseHandler;

            mainWindow.DataContext = shellViewModel;
            // ShowDialog blocks until the main window is closed, holding up the login hide handler
            // that called it.
            mainWindow.ShowDialog();
        }
    }
}
