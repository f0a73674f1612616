using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Data;
using System.Windows.Input;
using CobraMote.CobraMoteDevice;
using CobraMote.Events;
using CobraMote.Infrastructure;
using CobraMote.Model;

namespace CobraMote.ViewModels
{
    /// <summary>
    /// View model of the main window: the amplifiers found on the network, the device groups, the
    /// open workspaces (amplifiers, groups, e-mail and alert settings), the network and program
    /// settings, and the status line.
    /// </summary>
    public class MainViewModel : WorkspaceViewModel, IPresenter
    {
        #region Private Members

        private readonly UserMode mUserMode;
        private readonly AbstractGlobalSettings mSettings;
        private readonly List<string> mAdapters;
        private readonly ObservableCollection<WorkspaceViewModel> mWorkspaces =
            new ObservableCollection<WorkspaceViewModel>();

        /// <summary>
        /// The role passwords typed in this session, in plain text. Null means the box was not
        /// touched, so Save leaves that stored password as it is; an empty string clears it.
        /// </summary>
        private string mInstallerPassword;
        private string mManufacturerPassword;
        private string mKioskPassword;

        private CDevice mSelectedDevice;
        private Group mSelectedGroup;
        private string mStatusText;

        private RelayCommand mScanCommand;
        private RelayCommand mOpenAmpCommand;
        private RelayCommand mNewGroupCommand;
        private RelayCommand mEditGroupCommand;
        private RelayCommand mEmailSettingsCommand;
        private RelayCommand mAlertSettingsCommand;
        private RelayCommand mSaveSettingsCommand;

        #endregion

        #region Constructor

        public MainViewModel(UserMode userMode, AbstractGlobalSettings settings)
            : base(Guid.NewGuid())
        {
            mUserMode = userMode;
            mSettings = settings;
            DisplayName = "CobraMote";

            // The adapter list is read once; a changed adapter takes effect on Save.
            mAdapters = App.Manager.GetAdapterList();

            // The handler's target is this presenter, as EventPublisher requires.
            EventPublisher.Register<StatusTextEvent>(OnStatusText);
        }

        #endregion

        #region Events

        /// <summary>
        /// Never raised: the main view model lives as long as the program, so its status text
        /// subscription is never removed.
        /// </summary>
        public event Action Disposed = delegate { };

        #endregion

        #region Public Members

        #region Amplifiers

        /// <summary>
        /// The amplifiers found by the scans so far.
        /// </summary>
        public ObservableCollection<CDevice> Devices
        {
            get { return App.Manager.DeviceCollection; }
        }

        public CDevice SelectedDevice
        {
            get { return mSelectedDevice; }
            set
            {
                mSelectedDevice = value;
                SignalProperty("SelectedDevice");
            }
        }

        /// <summary>
        /// Scans the network for amplifiers with the signed-in role; found amplifiers are added to
        /// Devices.
        /// </summary>
        public ICommand ScanCommand
        {
            get
            {
                return mScanCommand ??
                       (mScanCommand = new RelayCommand(parm => App.Manager.ScanNetwork(mUserMode)));
            }
        }

        /// <summary>
        /// Opens the selected amplifier in a workspace, or brings its open workspace forward.
        /// </summary>
        public ICommand OpenAmpCommand
        {
            get { return mOpenAmpCommand ?? (mOpenAmpCommand = new RelayCommand(parm => OpenAmp())); }
        }

        #endregion

        #region Groups

        public ObservableCollection<Group> Groups
        {
            get { return App.Manager.GroupCollection; }
        }

        public Group SelectedGroup
        {
            get { return mSelectedGroup; }
            set
            {
                mSelectedGroup = value;
                SignalProperty("SelectedGroup");
            }
        }

        public ICommand NewGroupCommand
        {
            get
            {
                return mNewGroupCommand ??
                       (mNewGroupCommand = new RelayCommand(
                           parm => AddWorkspace(new GroupViewModel { DisplayName = "New Group" })));
            }
        }

        public ICommand EditGroupCommand
        {
            get { return mEditGroupCommand ?? (mEditGroupCommand = new RelayCommand(parm => EditGroup())); }
        }

        #endregion

        #region E-mail and Alerts

        public ICommand EmailSettingsCommand
        {
            get
            {
                return mEmailSettingsCommand ??
                       (mEmailSettingsCommand = new RelayCommand(
                           parm => AddWorkspace(new EmailViewModel { DisplayName = "E-mail Settings" })));
            }
        }

        public ICommand AlertSettingsCommand
        {
            get
            {
                return mAlertSettingsCommand ??
                       (mAlertSettingsCommand = new RelayCommand(
                           parm => AddWorkspace(new NotificationViewModel { DisplayName = "Alert Settings" })));
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// The network adapters CobraNet discovery can use; AdapterIndex is an index into it.
        /// </summary>
        public List<string> Adapters
        {
            get { return mAdapters; }
        }

        public int AdapterIndex
        {
            get { return mSettings.AdapterIndex; }
            set
            {
                // A list with nothing selected reports -1; that is not an adapter.
                if (value < 0 || value == mSettings.AdapterIndex)
                    return;

                mSettings.AdapterIndex = value;
                SignalProperty("AdapterIndex");
            }
        }

        public bool ManageIPAddress
        {
            get { return mSettings.ManageIPAddress; }
            set
            {
                if (value == mSettings.ManageIPAddress)
                    return;

                mSettings.ManageIPAddress = value;
                SignalProperty("ManageIPAddress");
            }
        }

        public string IPAddressFrom
        {
            get { return mSettings.IPAddressFrom; }
            set
            {
                if (value == mSettings.IPAddressFrom)
                    return;

                mSettings.IPAddressFrom = value;
                SignalProperty("IPAddressFrom");
            }
        }

        public string IPAddressTo
        {
            get { return mSettings.IPAddressTo; }
            set
            {
                if (value == mSettings.IPAddressTo)
                    return;

                mSettings.IPAddressTo = value;
                SignalProperty("IPAddressTo");
            }
        }

        /// <summary>
        /// Picks the map files at the next start: 0 is version 20a, any other value version 22.
        /// </summary>
        public int CobraMoteVersion
        {
            get { return mSettings.CobraMoteVersion; }
            set
            {
                if (value < 0 || value == mSettings.CobraMoteVersion)
                    return;

                mSettings.CobraMoteVersion = value;
                SignalProperty("CobraMoteVersion");
            }
        }

        public int Degrees
        {
            get { return mSettings.Degrees; }
            set
            {
                if (value == mSettings.Degrees)
                    return;

                mSettings.Degrees = value;
                SignalProperty("Degrees");
            }
        }

        /// <summary>
        /// Write-only: the view's password box passes what is typed; Save stores it encrypted.
        /// </summary>
        public string InstallerPassword
        {
            set { mInstallerPassword = value; }
        }

        /// <summary>
        /// Write-only: the view's password box passes what is typed; Save stores it encrypted.
        /// </summary>
        public string ManufacturerPassword
        {
            set { mManufacturerPassword = value; }
        }

        /// <summary>
        /// Write-only: the view's password box passes what is typed; Save stores it encrypted.
        /// This is the password of the User (kiosk) role.
        /// </summary>
        public string KioskPassword
        {
            set { mKioskPassword = value; }
        }

        /// <summary>
        /// Stores the passwords typed, saves the settings and restarts CobraNet discovery with them.
        /// </summary>
        public ICommand SaveSettingsCommand
        {
            get
            {
                return mSaveSettingsCommand ??
                       (mSaveSettingsCommand = new RelayCommand(parm => SaveSettings()));
            }
        }

        #endregion

        public string StatusText
        {
            get { return mStatusText; }
            set
            {
                mStatusText = value;
                SignalProperty("StatusText");
            }
        }

        /// <summary>
        /// The open workspaces; each one is removed when it asks to close.
        /// </summary>
        public ObservableCollection<WorkspaceViewModel> Workspaces
        {
            get { return mWorkspaces; }
        }

        /// <summary>
        /// Asks the owner, through RequestClose, to close the main window.
        /// </summary>
        public ICommand ExitCommand
        {
            get { return CloseCommand; }
        }

        #endregion

        #region Private Methods

        private void OnStatusText(StatusTextEvent statusTextEvent)
        {
            StatusText = statusTextEvent.StatusText;
        }

        private void OpenAmp()
        {
            var device = SelectedDevice;

            if (device == null)
                return;

            foreach (var workspace in mWorkspaces)
            {
                if (workspace.WorkspaceId == device.ID)
                {
                    SetActiveWorkspace(workspace);
                    return;
                }
            }

            var dspControlMap = IoC.Resolve<DeviceConstants>().CurrentMap;
            AddWorkspace(new AmpViewModel(device, mUserMode, dspControlMap));
        }

        private void EditGroup()
        {
            var group = SelectedGroup;

            if (group == null)
                return;

            AddWorkspace(new GroupViewModel(group) { DisplayName = group.Name });
        }

        private void AddWorkspace(WorkspaceViewModel workspace)
        {
            workspace.RequestClose += OnWorkspaceRequestClose;
            mWorkspaces.Add(workspace);
            SetActiveWorkspace(workspace);
        }

        private void OnWorkspaceRequestClose(object sender, EventArgs e)
        {
            var workspace = (WorkspaceViewModel)sender;
            workspace.RequestClose -= OnWorkspaceRequestClose;
            mWorkspaces.Remove(workspace);
        }

        /// <summary>
        /// Makes the workspace the current item, which a view synchronised with the current item
        /// shows.
        /// </summary>
        private void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            var collectionView = CollectionViewSource.GetDefaultView(mWorkspaces);

            if (collectionView != null)
            {
                collectionView.MoveCurrentTo(workspace);
            }
        }

        private void SaveSettings()
        {
            // Only the passwords typed in this session are written; an empty one leaves the role
            // open, as LoginViewModel treats an empty stored password.
            if (mInstallerPassword != null)
            {
                mSettings.InstallerPassword = EncryptPassword(mInstallerPassword);
            }

            if (mManufacturerPassword != null)
            {
                mSettings.ManufacturerPassword = EncryptPassword(mManufacturerPassword);
            }

            if (mKioskPassword != null)
            {
                mSettings.KioskPassword = EncryptPassword(mKioskPassword);
            }

            mSettings.Save();
            App.Manager.ReInitializeCobraNetAdapters();
        }

        private static string EncryptPassword(string password)
        {
            return string.IsNullOrEmpty(password)
                       ? string.Empty
                       : new PasswordEncryption().EncryptPassword(password);
        }

        #endregion
    }
}
