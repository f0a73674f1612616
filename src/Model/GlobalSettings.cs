/*
 * Implements the abstract settings on top of the application's generated Settings class. Each
 * property reads from and writes to one Settings instance held for the object's lifetime, and Save
 * hands that instance's values on to be persisted. Setters compare first and return when the value
 * is unchanged, so assigning the same value leaves the Settings instance untouched. Nothing is
 * written between Save calls, so changes made without a later Save are lost.
 */
namespace CobraMote.Model
{
    using CobraMote.Properties;

    public class GlobalSettings : AbstractGlobalSettings
    {
        /// <summary>
        /// Every property goes through this one instance, so later getters return its in-memory
        /// values even before Save.
        /// </summary>
        private readonly Settings mSettings;

        public GlobalSettings()
        {
            // A separate object from the Settings instance that NotificationConfiguration creates
            // for itself, though both are of the same generated class.
            mSettings = new Settings();
        }

        #region General

        public override int AdapterIndex
        {
            get
            {
                return mSettings.AdapterIndex;
            }

            set
            {
                // For ints this is plain numeric equality; for example, setting 2 when 2 is stored
                // returns before mSettings is touched.
                if (value == mSettings.AdapterIndex)
                {
                    return;
                }

                // Assignment changes only the value held in memory by mSettings; it becomes
                // lasting only after Save.
                mSettings.AdapterIndex = value;
            }
        }

        public override int Degrees
        {
            get
            {
                return mSettings.Degrees;
            }

            set
            {
                if (value == mSettings.Degrees)
                {
                    return;
                }

                mSettings.Degrees = value;
            }
        }

        public override bool ManageIPAddress
        {
            get
            {
                return mSettings.ManageIPAddress;
            }

            set
            {
                if (value == mSettings.ManageIPAddress)
                {
                    return;
                }

                mSettings.ManageIPAddress = value;
            }
        }

        public override string IPAddressFrom
        {
            get
            {
                return mSettings.IPAddressFrom;
            }

            set
            {
                // String == compares content ordinally and is null-safe, so an equal string built
                // elsewhere still counts as unchanged, and null equals only null.
                if (value == mSettings.IPAddressFrom)
                {
                    return;
                }

                mSettings.IPAddressFrom = value;
            }
        }

        public override string IPAddressTo
        {
            get
            {
                return mSettings.IPAddressTo;
            }

            set
            {
                if (value == mSettings.IPAddressTo)
                {
                    return;
                }

                mSettings.IPAddressTo = value;
            }
        }

        public override string InstallerPassword
        {
            get
            {
                return mSettings.InstallerPassword;
            }

            set
            {
                if (value == mSettings.InstallerPassword)
                {
                    return;
                }

                mSettings.InstallerPassword = value;
            }
        }

        public override string ManufacturerPassword
        {
            get
            {
                return mSettings.ManufacturerPassword;
            }

            set
            {
                if (value == mSettings.ManufacturerPassword)
                {
                    return;
                }

                mSettings.ManufacturerPassword = value;
            }
        }

        public override string KioskPassword
        {
            get
            {
                return mSettings.KioskPassword;
            }

            set
            {
                if (value == mSettings.KioskPassword)
                {
                    return;
                }

                mSettings.KioskPassword = value;
            }
        }

        public override bool EmailRequiresAuthorization
        {
            get
            {
                return mSettings.EmailRequiresAuthorization;
            }

            set
            {
                if (value == mSettings.EmailRequiresAuthorization)
                {
                    return;
                }

                mSettings.EmailRequiresAuthorization = value;
            }
        }

        public override string EmailHost
        {
            get
            {
                return mSettings.EmailHost;
            }

            set
            {
                if (value == mSettings.EmailHost)
                {
                    return;
                }

                mSettings.EmailHost = value;
            }
        }

        public override string EmailPassword
        {
            get
            {
                return mSettings.EmailPassword;
            }

            set
            {
                if (value == mSettings.EmailPassword)
                {
                    return;
                }

                mSettings.EmailPassword = value;
            }
        }

        /// <summary>
        /// No range check is made here, so any int, zero or negative included, is passed on to
        /// Settings.
        /// </summary>
        public override int EmailPort
        {
            get
            {
                return mSettings.EmailPort;
            }

            set
            {
                if (value == mSettings.EmailPort)
                {
                    return;
                }

                mSettings.EmailPort = value;
            }
        }

        public override string EmailSubject
        {
            get
            {
                return mSettings.EmailSubject;
            }

            set
            {
                if (value == mSettings.EmailSubject)
                {
                    return;
                }

                mSettings.EmailSubject = value;
            }
        }

        public override string EmailFrom
        {
            get
            {
                return mSettings.EmailFrom;
            }

            set
            {
                if (value == mSettings.EmailFrom)
                {
                    return;
                }

                mSettings.EmailFrom = value;
            }
        }

        public override string EmailUsername
        {
            get
            {
                return mSettings.EmailUsername;
            }

            set
            {
                if (value == mSettings.EmailUsername)
                {
                    return;
                }

                mSettings.EmailUsername = value;
            }
        }

        /// <summary>
        /// Maps onto the Settings property named Version, so the stored setting's name differs from
        /// this property's name.
        /// </summary>
        public override int CobraMoteVersion
        {
            get
            {
                return mSettings.Version;
            }

            set
            {
                if (value == mSettings.Version)
                {
                    return;
                }

                mSettings.Version = value;
            }
        }

        /// <summary>
        /// The only step that persists; it saves whatever mSettings holds, including every value
        /// set since the last Save.
        /// </summary>
        public override void Save()
        {
            mSettings.Save();
        }

        #endregion
    }
}
