/*
 * Exposes the alert settings as read-write properties over one generated Settings instance: a
 * master switch, then for clip, temperature and impedance alerts an on/off flag, a threshold and a
 * minimum number of minutes between alerts, plus a temperature scaling offset. Setters assign
 * without comparing, and values persist only when UpdateSettings is called.
 */
namespace CobraMote.Notification
{
    using CobraMote.Properties;

    public class NotificationConfiguration : INotificationConfiguration
    {
        public void UpdateSettings()
        {
            // The only step that persists; property setters change the in-memory Settings only.
            mSettings.Save();
        }

        public virtual bool ShouldNotifyUsers
        {
            get
            {
                return mSettings.NotifyUsers;
            }

            set
            {
                mSettings.NotifyUsers = value;
            }
        }

        public virtual bool ShouldNotifyClip
        {
            get
            {
                return mSettings.NotifyClip;
            }

            set
            {
                mSettings.NotifyClip = value;
            }
        }

        /// <summary>
        /// Number of separate clip episodes needed before a clip alert is considered.
        /// </summary>
        public virtual int ClipThreshold
        {
            get
            {
                return mSettings.ClipThreshold;
            }

            set
            {
                mSettings.ClipThreshold = value;
            }
        }

        public virtual int ClipMinutes
        {
            get
            {
                return mSettings.ClipMinutes;
            }

            set
            {
                mSettings.ClipMinutes = value;
            }
        }

        public virtual bool ShouldNotifyTemperature
        {
            get
            {
                return mSettings.NotifyTemperature;
            }

            set
            {
                mSettings.NotifyTemperature = value;
            }
        }

        /// <summary>
        /// Compared with the converted temperature value, not with the raw reading passed to the
        /// temperature tracker.
        /// </summary>
        public virtual double TemperatureThreshold
        {
            get
            {
                return mSettings.TemperatureThreshold;
            }

            set
            {
                mSettings.TemperatureThreshold = value;
            }
        }

        public virtual int TemperatureMinutes
        {
            get
            {
                return mSettings.TemperatureMinutes;
            }

            set
            {
                mSettings.TemperatureMinutes = value;
            }
        }

        /// <summary>
        /// Added to the raw temperature before conversion; the temperature tracker reads this value
        /// once when created, so later changes do not reach existing trackers.
        /// </summary>
        public virtual double TemperatureScaling
        {
            get
            {
                return mSettings.TemperatureScaling;
            }

            set
            {
                mSettings.TemperatureScaling = value;
            }
        }

        public virtual bool ShouldNotifyImpedance
        {
            get
            {
                return mSettings.NotifyImpedance;
            }

            set
            {
                mSettings.NotifyImpedance = value;
            }
        }

        /// <summary>
        /// Number of open or short episodes on a channel needed before an impedance alert is
        /// considered.
        /// </summary>
        public virtual int ImpedanceThreshold
        {
            get
            {
                return mSettings.ImpedanceThreshold;
            }

            set
            {
                mSettings.ImpedanceThreshold = value;
            }
        }

        public virtual int ImpedanceMinutes
        {
            get
            {
                return mSettings.ImpedanceMinutes;
            }

            set
            {
                mSettings.ImpedanceMinutes = value;
            }
        }

        #region Settings

        /// <summary>
        /// Separate from the Settings object that GlobalSettings creates, though both are instances
        /// of the same generated class.
        /// </summary>
        private readonly Settings mSettings = new Settings();

        #endregion
    }
}
