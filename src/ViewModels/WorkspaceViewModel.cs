using System;
using System.Windows.Input;
using CobraMote.CobraMoteDevice;
using CobraMote.Infrastructure;

namespace CobraMote.ViewModels
{
    /// <summary>
    /// Base of the view models shown as a window or workspace: a display name, and Close and Hide
    /// commands that ask the owner, through RequestClose and RequestHide, to close or hide it.
    /// </summary>
    public abstract class WorkspaceViewModel : DeviceBase
    {
        #region Private Members

        private RelayCommand mCloseCommand;
        private RelayCommand mHideCommand;
        private string mDisplayName;

        #endregion

        #region Constructor

        protected WorkspaceViewModel(Guid workspaceId)
        {
            WorkspaceId = workspaceId;
        }

        #endregion

        #region Public Members

        public event EventHandler RequestClose;

        public event EventHandler RequestHide;

        /// <summary>
        /// Identifies what the workspace shows, e.g. the amplifier's ID for an amplifier workspace.
        /// </summary>
        public Guid WorkspaceId { get; private set; }

        public string DisplayName
        {
            get { return mDisplayName; }
            set
            {
                mDisplayName = value;
                SignalProperty("DisplayName");
            }
        }

        public ICommand CloseCommand
        {
            get { return mCloseCommand ?? (mCloseCommand = new RelayCommand(parm => OnRequest(RequestClose))); }
        }

        public ICommand HideCommand
        {
            get { return mHideCommand ?? (mHideCommand = new RelayCommand(parm => OnRequest(RequestHide))); }
        }

        #endregion

        #region Private Methods

        private void OnRequest(EventHandler request)
        {
            if (request != null)
            {
                request(this, EventArgs.Empty);
            }
        }

        #endregion
    }
}
