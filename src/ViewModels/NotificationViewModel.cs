/*
 * Exposes the notification configuration resolved from IoC as bindable properties. They turn user,
 * clip, temperature and impedance alerts on or off and set each one's threshold and minutes. Every
 * setter writes straight into that configuration object and raises a change notification only when
 * the value differs. Nothing here checks ranges or keeps an earlier copy, so edits are in the
 * object as soon as they are made. UpdateAndClose calls the object's UpdateSettings and then
 * closes the view.
 */
using System;
using System.Windows.Input;
using CobraMote.Infrastructure;
using CobraMote.Notification;

namespace CobraMote.ViewModels
{
    public class NotificationViewModel : WorkspaceViewModel
    {
        #region Private Members

        private readonly INotificationConfiguration mModel;
        private RelayCommand mUpdateAndCloseCommand;

        #endregion
        
        #region Constructor
        public NotificationViewModel()
            : base(Guid.NewGuid())
        {
            // All the properties below read and write this object rather than local fields, so its
            // values are what the view shows.
            mModel = IoC.Resolve<INotificationConfiguration>();
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Created on first access and cached, so bindings get the same instance each time.
        /// </summary>
        public ICommand UpdateAndCloseCommand
        {
            get
            {
                return mUpdateAndCloseCommand ??
                       (mUpdateAndCloseCommand = new RelayCommand(parm => UpdateAndClose()));
            }
        }

        /// <summary>
        /// The equality check skips both the write and the change event when the value is
        /// unchanged, so a two-way binding setting back the same value causes no further
        /// notification.
        /// </summary>
        public virtual bool ShouldNotifyUsers
        {
            get { return mModel.ShouldNotifyUsers; }
            set
            {
                if (value == mModel.ShouldNotifyUsers)
                    return;

                mModel.ShouldNotifyUsers = value;
                SignalProperty("ShouldNotifyUsers");
            }
        }

        public virtual bool ShouldNotifyClip
        {
            get { return mModel.ShouldNotifyClip; }
            set
            {
                if (value == mModel.ShouldNotifyClip)
                    return;

                mModel.ShouldNotifyClip = value;
                SignalProperty("ShouldNotifyClip");
            }
        }

        /// <summary>
        /// Each alert pairs a threshold with a minutes value. Both are passed to the model as
        /// given, with no range check here.
        /// </summary>
        public virtual int ClipThreshold
        {
            get { return mModel.ClipThreshold; }
            set
            {
                if (value == mModel.ClipThreshold)
                    return;

                mModel.ClipThreshold = value;
                SignalProperty("ClipThreshold");
            }
        }

        public virtual int ClipMinutes
        {
            get { return mModel.ClipMinutes; }
            set
            {
                if (value == mModel.ClipMinutes)
                    return;

                mModel.ClipMinutes = value;
                SignalProperty("ClipMinutes");
            }
        }

        public virtual bool ShouldNotifyTemperature
        {
            get { return mModel.ShouldNotifyTemperature; }
            set
            {
                if (value == mModel.ShouldNotifyTemperature)
                    return;

                mModel.ShouldNotifyTemperature = value;
                SignalProperty("ShouldNotifyTemperature");
            }
        }

        /// <summary>
        /// Compared by exact double equality, so 70.0 and 70.00001 count as different and both are
        /// written.
        /// </summary>
        public virtual double TemperatureThreshold
        {
            get { return mModel.TemperatureThreshold; }
            set
            {
                if (value == mModel.TemperatureThreshold)
                    return;

                mModel.TemperatureThreshold = value;
                SignalProperty("TemperatureThreshold");
            }
        }

        public virtual int TemperatureMinutes
        {
            get { return mModel.TemperatureMinutes; }
            set
            {
                if (value == mModel.TemperatureMinutes)
                    return;

                mModel.TemperatureMinutes = value;
                SignalProperty("TemperatureMinutes");
            }
        }

        public virtual bool ShouldNotifyImpedance
        {
            get { return mModel.ShouldNotifyImpedance; }
            set
            {
                if (value == mModel.ShouldNotifyImpedance)
                    return;

                mModel.ShouldNotifyImpedance = value;
                SignalProperty("ShouldNotifyImpedance");
            }
        }

        public virtual int ImpedanceThreshold
        {
            get { return mModel.ImpedanceThreshold; }
            set
            {
                if (value == mModel.ImpedanceThreshold)
                    return;

                mModel.ImpedanceThreshold = value;
                SignalProperty("ImpedanceThreshold");
            }
        }

        public virtual int ImpedanceMinutes
        {
            get { return mModel.ImpedanceMinutes; }
            set
            {
                if (value == mModel.ImpedanceMinutes)
                    return;

                mModel.ImpedanceMinutes = value;
                SignalProperty("ImpedanceMinutes");
            }
        }

        /// <summary>
        /// UpdateSettings runs before the close, so if it throws the close is never reached and the
        /// view stays open.
        /// </summary>
        public void UpdateAndClose()
        {
            mModel.UpdateSettings();
            CloseCommand.Execute(null);
        }

        #endregion
    }
}
