/*
 * Edits the email alert settings and the list of alert recipients. Host, port, sender, subject,
 * username and the authorization flag pass straight through to the shared settings object resolved
 * from IoC. A typed password is held in a SecureString until UpdateSettings encrypts it into the
 * settings and saves them. Recipients are loaded once from the email user repository into an
 * observable list, and each add or delete goes to the repository first and then to that list. A
 * test email is built from the current field values and the typed password, so settings can be
 * tried before they are saved.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Input;
using CobraMote.Email;
using CobraMote.Infrastructure;
using CobraMote.Model;

namespace CobraMote.ViewModels
{
    public class EmailViewModel : WorkspaceViewModel
    {
        #region Private Members
        private readonly AbstractGlobalSettings mSettings;
        /// <summary>
        /// Holds the password as typed. It reaches mSettings only when UpdateSettings runs, and
        /// stays empty until the Password setter is called.
        /// </summary>
        private readonly SecureString mPassword = new SecureString();

        private RelayCommand mAddUserCommand;
        /// <summary>
        /// Assigned once by LoadEmailUsers and never replaced, so bindings keep seeing the same
        /// instance and pick up adds and removes through the collection's change events.
        /// </summary>
        private ObservableCollection<EmailUser> mEmailUsers;
        private string mRecipientEmail;
        private string mRecipientName;
        private RelayCommand mRemoveUserCommand;
        private RelayCommand mTestEmailCommand;
        private RelayCommand mUpdateSettingsCommand;
        #endregion

        #region Constuctor
        public EmailViewModel()
            : base(Guid.NewGuid())
        {
            // Must be resolved before LoadEmailUsers and before any settings property is read,
            // since they all go through mSettings.
            mSettings = IoC.Resolve<AbstractGlobalSettings>();

            LoadEmailUsers();
        }
        #endregion

        #region Public Members
        public string RecipientName
        {
            get { return mRecipientName; }
            set
            {
                mRecipientName = value;
                SignalProperty("RecipientName");
            }
        }

        public string RecipientEmail
        {
            get { return mRecipientEmail; }
            set
            {
                mRecipientEmail = value;
                SignalProperty("RecipientEmail");
            }
        }

        /// <summary>
        /// These settings properties change mSettings in memory without raising a change
        /// notification. UpdateSettings is the only method here that calls Save.
        /// </summary>
        public virtual bool AuthorizationRequired
        {
            get { return mSettings.EmailRequiresAuthorization; }
            set
            {
                if (mSettings.EmailRequiresAuthorization == value)
                    return;

                mSettings.EmailRequiresAuthorization = value;
            }
        }

        public virtual ObservableCollection<EmailUser> EmailUsers
        {
            get { return mEmailUsers; }
        }

        public virtual string Host
        {
            get { return mSettings.EmailHost; }
            set
            {
                if (mSettings.EmailHost.Equals(value))
                    return;

                mSettings.EmailHost = value;
            }
        }

        /// <summary>
        /// The getter returns the saved password, decrypted, or an empty string when none is saved.
        /// It does not read back what the setter stored, so a typed value shows up here only after
        /// UpdateSettings has saved it.
        /// </summary>
        public virtual string Password
        {
            get
            {
                return string.IsNullOrEmpty(mSettings.EmailPassword)
                           ? string.Empty
                           : new PasswordEncryption().DecryptPassword(mSettings.EmailPassword);
            }
            set
            {
                // Null or empty clears the held password, so a later UpdateSettings encrypts an
                // empty string.
                if (string.IsNullOrEmpty(value))
                {
                    mPassword.Clear();
                    return;
                }

                // The old content is cleared first so a shorter new password leaves no trailing
                // characters. Each character is then inserted at its index, e.g. "ab" puts 'a' at
                // 0 and 'b' at 1.
                mPassword.Clear();
                for (int i = 0; i < value.Length; i++)
                {
                    mPassword.InsertAt(i, value[i]);
                }
            }
        }

        public virtual int Port
        {
            get { return mSettings.EmailPort; }
            set
            {
                if (mSettings.EmailPort == value)
                    return;

                mSettings.EmailPort = value;
            }
        }

        public virtual string Subject
        {
            get { return mSettings.EmailSubject; }
            set
            {
                if (mSettings.EmailSubject.Equals(value))
                    return;

                mSettings.EmailSubject = value;
            }
        }

        public virtual string From
        {
            get { return mSettings.EmailFrom; }
            set
            {
                if (mSettings.EmailFrom.Equals(value))
                    return;

                mSettings.EmailFrom = value;
            }
        }

        public virtual string Username
        {
            get { return mSettings.EmailUsername; }
            set
            {
                if (mSettings.EmailUsername.Equals(value))
                    return;

                mSettings.EmailUsername = value;
            }
        }

        /// <summary>
        /// Each command is created on first access and cached, so repeated binding reads return the
        /// same instance.
        /// </summary>
        public ICommand UpdateCommand
        {
            get { return mUpdateSettingsCommand ?? (mUpdateSettingsCommand = new RelayCommand(cmd => UpdateSettings())); }
        }

        public ICommand AddUserCommand
        {
            get { return mAddUserCommand ?? (mAddUserCommand = new RelayCommand(cmd => AddUser())); }
        }

        public ICommand EmailTestCommand
        {
            get { return mTestEmailCommand ?? (mTestEmailCommand = new RelayCommand(cmd => EmailTest())); }
        }

        public ICommand RemoveUserCommand
        {
            get { return mRemoveUserCommand ?? (mRemoveUserCommand = new RelayCommand(cmd => RemoveUser())); }
        }

        public EmailUser SelectedItem { get; set; }

        public int SelectedIndex { get; set; }
        #endregion

        #region Private Methods
        private void LoadEmailUsers()
        {
            var repository = IoC.Resolve<IEmailUserRepository>();
            mEmailUsers = new ObservableCollection<EmailUser>(repository.GetEmailUserList());
        }

        /// <summary>
        /// Copies the held password into unmanaged memory and turns it into a string for
        /// encryption, then saves all settings. The finally block zeroes and frees that memory even
        /// when encryption or saving throws.
        /// </summary>
        public void UpdateSettings()
        {
            IntPtr unmanagedString = IntPtr.Zero;

            try
            {
                unmanagedString = Marshal.SecureStringToGlobalAllocUnicode(mPassword);
                mSettings.EmailPassword = new PasswordEncryption().EncryptPassword(Marshal.PtrToStringUni(unmanagedString));
                mSettings.Save();
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(unmanagedString);
            }
        }

        /// <summary>
        /// The repository delete runs before the list removal, so if it throws the recipient stays
        /// visible.
        /// </summary>
        internal void DeleteUser(EmailUser userToDelete)
        {
            var repository = IoC.Resolve<IEmailUserRepository>();
            repository.DeleteEmailUser(userToDelete);
            EmailUsers.Remove(userToDelete);
        }

        /// <summary>
        /// Returns false when a recipient with the same address is already listed; nothing is
        /// saved then.
        /// </summary>
        internal bool SaveEmailUser(EmailUser userToSave)
        {
            if (EmailUsers.Any(storedUser => storedUser.EmailAddress == userToSave.EmailAddress))
                return false;

            var repository = IoC.Resolve<IEmailUserRepository>();
            // Stored before being added to the list, so a repository failure leaves the list
            // unchanged.
            repository.AddEmailUser(userToSave);

            EmailUsers.Add(userToSave);
            return true;
        }

        internal void TestUser(EmailUser userToTest)
        {
            var emailService = new EmailService();
            // The request is built from the settings as edited, with the password as typed, so
            // new settings can be tested before they are saved.
            var response = emailService.SendEmail(CreateEmailRequest(), userToTest, "CobraMote Device Alert");

            if (response)
            {
                MessageBox.Show("Unable to send test email.\r\n Please check your email settings", "Email Test",
                                MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Both fields must be non-empty. They are cleared only after a successful save, so on a
        /// duplicate the typed values stay for correction.
        /// </summary>
        private void AddUser()
        {
            if (string.IsNullOrEmpty(RecipientName) || string.IsNullOrEmpty(RecipientEmail))
            {
                MessageBox.Show("Please enter a valid Recipient Name or Recipient Email.");
                return;
            }
            
            var user = new EmailUser{UserName=RecipientName,EmailAddress = RecipientEmail};
            if (!SaveEmailUser(user))
            {
                MessageBox.Show("Email address already exists.", "Email Address", MessageBoxButton.OK);
                return;
            }

            RecipientName = string.Empty;
            RecipientEmail = string.Empty;
        }

        /// <summary>
        /// Sends only when Utilities.ValidateEmailAddress accepts the address, and otherwise does
        /// nothing and shows no message. The trimmed address goes into a throwaway user that is
        /// never added to the list.
        /// </summary>
        private void EmailTest()
        {
            if (Utilities.ValidateEmailAddress(RecipientEmail))
            {
                var user = new EmailUser {UserName = "Test User", EmailAddress = RecipientEmail.Trim()};
                TestUser(user);
            }
        }

        private void RemoveUser()
        {
            // -1 means nothing is selected in the bound list. SelectedItem is what gets deleted
            // after the user confirms with OK.
            if (SelectedIndex == -1)
            {
                return;
            }

            var result = MessageBox.Show("Are you sure you want to remove this account?", "Remove email account",
                                         MessageBoxButton.OKCancel);

            if (result == MessageBoxResult.OK)
            {
                DeleteUser(SelectedItem);
            }
        }

        private EmailRequest CreateEmailRequest()
        {
            // NetworkCredential's Password property turns the SecureString into a plain string for
            // the request.
            return new EmailRequest
                       {
                           Host = Host,
                           Port = Port,
                           From = From,
                           Subject = Subject,
                           UserName = Username,
                           Password = new NetworkCredential(string.Empty, mPassword).Password,
                           IsAuthorizationRequired = AuthorizationRequired
                       };
        }
        #endregion
    }
}
