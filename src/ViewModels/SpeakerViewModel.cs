#region Declarations
using System;
using System.Windows.Input;
using CobraMote.Infrastructure;
using CobraMote.CobraMoteDevice;
using CobraMote.Model;
#endregion Declarations

namespace CobraMote.ViewModels
{
    /// <summary>
    /// This class defines a view model that represents a speaker.  
    /// This virtually contains a CobraMote speaker.
    /// </summary>
    public class SpeakerViewModel : WorkspaceViewModel
    {
        #region Private attributes
        /// <summary>
        /// Held for the view model's lifetime; every property reads and writes this instance
        /// directly, so edits show up in anyone else holding the same Speaker.
        /// </summary>
        private readonly Speaker mSpeaker;
        private RelayCommand mSaveCommand;
        #endregion Private attributes

        #region Public interface
        ///<summary>
        /// Constructor.
        /// </summary>
        public SpeakerViewModel(Speaker theSpeaker)
            : base(Guid.NewGuid())
        {
            // The base receives a fresh Guid, while ID below returns the speaker's own ID, so the
            // two are separate values.
            mSpeaker = theSpeaker;
        }

        ///<summary>
        /// Unique identifier for the speaker.
        /// </summary>
        public Guid ID
        {
            get { return mSpeaker.ID; }
        }

        ///<summary>
        /// Speaker's "friendly" description.
        /// </summary>
        public string SpeakerName
        {
            get { return mSpeaker.SpeakerName; }
            set
            {
                // Throws if value is null; skipping equal values avoids raising change
                // notifications for no change.
                if (value.Equals(mSpeaker.SpeakerName))
                    return;

                mSpeaker.SpeakerName = value;
                // SpeakerDisplayName is built from the name, so it must be signalled too or the
                // displayed text goes stale.
                SignalProperty("SpeakerName", "SpeakerDisplayName");
            }
        }

        ///<summary>
        /// Speaker's model type.
        /// </summary>
        public DeviceModel SpeakerModel
        {
            get { return mSpeaker.SpeakerModel; }
            set
            {
                // Throws if value is null; an unchanged model raises no notifications.
                if (value.Equals(mSpeaker.SpeakerModel))
                    return;

                mSpeaker.SpeakerModel = value;
                // The model is part of the display name, so both properties are signalled.
                SignalProperty("SpeakerModel", "SpeakerDisplayName");
            }
        }

        ///<summary>
        /// Return combination of "friendly name" and model's text.
        /// </summary>
        public string SpeakerDisplayName
        {
            get { return mSpeaker.ToString(); }
        }

        /// <summary>
        /// Returns the command that, when invoked, attempts
        /// save this speaker's data.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // Created on first use and then reused, so bindings always get the same command
                // instance.
                if (mSaveCommand == null)
                {
                    mSaveCommand = new RelayCommand(cmd => Save());
                }

                return mSaveCommand;
            }
        }

        /// <summary>
        /// The method that actually saves the speaker's data.
        /// Right now, there's no storage.
        /// </summary>
        public void Save()
        { }
        #endregion Public interface
    }
}
