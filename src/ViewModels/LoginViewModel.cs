/*
 * Checks the typed password against the stored encrypted password for the chosen user mode and
 * runs HideCommand when they match. The mode starts as Installer and the password as empty. A
 * wrong password does nothing and shows no message.
 */
using System;
using System.Windows.Input;
using CobraMote.Infrastructure;
using CobraMote.Model;

namespace CobraMote.ViewModels
{
    public class LoginViewModel : WorkspaceViewModel
    {
        #region Private Members

        private readonly AbstractGlobalSettings mSettings;
        private string mPassword;
        private RelayCommand mSignInCommand;
        private UserMode mUserMode;

        #endregion

        #region Constructor
        /// <summary>
        /// Settings are resolved once here, but the stored passwords are read from them at each
        /// sign-in, so later changes to that object apply without recreating this view model.
        /// </summary>
        public LoginViewModel()
            : base(Guid.NewGuid())
        {
            mSettings = IoC.Resolve<AbstractGlobalSettings>();
            mUserMode = UserMode.Installer;
            mPassword = string.Empty;
        }

        #endregion

        #region Public Methods
        public ICommand SignInCommand
        {
            get { return mSignInCommand ?? (mSignInCommand = new RelayCommand(parm => SignIn())); }
        }

        public UserMode UserMode
        {
            get { return mUserMode; }
            set
            {
                if (value == mUserMode)
                    return;

                mUserMode = value;
                SignalProperty("UserMode");
            }
        }

        public string Password
        {
            get { return mPassword; }
            set
            {
                // Only a different value is stored and signaled, so setting the same text again
                // raises no change event.
                if (value == mPassword)
                    return;

                mPassword = value;
                SignalProperty("Password");
            }
        }

        /// <summary>
        /// Each mode checks its own setting: User uses KioskPassword, Installer uses
        /// InstallerPassword and Manufacturer uses ManufacturerPassword. Any other mode value signs
        /// nobody in.
        /// </summary>
        public void SignIn()
        {
            switch (mUserMode)
            {
                case UserMode.User:
                    if (ValidateKioskPassword(mPassword))
                        HideCommand.Execute(null);
                    break;
                case UserMode.Installer:
                    if (ValidateInstallerPassword(mPassword))
                        HideCommand.Execute(null);
                    break;
                case UserMode.Manufacturer:
                    if (ValidateManufacturerPassword(mPassword))
                        HideCommand.Execute(null);
                    break;
                default:
                    break;
            }
        }
        #endregion

        #region Private Methods
        private bool ValidateInstallerPassword(string password)
        {
            return ValidatePassword(password, mSettings.InstallerPassword);
        }

        private bool ValidateKioskPassword(string password)
        {
            return ValidatePassword(password, mSettings.KioskPassword);
        }

        private bool ValidateManufacturerPassword(string password)
        {
            return ValidatePassword(password, mSettings.ManufacturerPassword);
        }

        private static bool ValidatePassword(string password, string encryptedPassword)
        {
            // An empty or missing stored password lets any typed password through, including an
            // empty one.
            if (string.IsNullOrEmpty(encryptedPassword))
            {
                return true;
            }

            // The stored value is decrypted and compared by exact, case-sensitive string equality,
            // e.g. "Pass" does not match "pass".
            PasswordEncryption encrypt = new PasswordEncryption();
            return password.Equals(encrypt.DecryptPassword(encryptedPassword));
        }
        #endregion
    }
}
