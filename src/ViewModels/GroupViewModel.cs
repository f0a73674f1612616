/*
 * Edits a group of amplifiers, whose members are the devices in App.Manager.DeviceCollection with
 * a GroupID equal to the group's ID. Delay and gain changes are pushed to every member as the
 * difference from the last pushed value, so each amp keeps its own offset. Standby is set to the
 * same value on all of them. The group itself is added or updated through the group repository
 * before the view closes. Snapshots write each member's preset to an XML file keyed by MAC
 * address, and loading one applies each entry back to the member with that address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using CobraMote.CobraMoteDevice;
using CobraMote.Infrastructure;
using CobraMote.Model;
using System.IO;
using Microsoft.Win32;

namespace CobraMote.ViewModels
{
    public class GroupViewModel : WorkspaceViewModel
    {
        #region Private Members
        private readonly Group mGroup;

        private RelayCommand mLoadSnapshotCommand;
        /// <summary>
        /// These hold the last value pushed to the devices, so only the change is applied. Both
        /// start at the group's stored values.
        /// </summary>
        private int mPreviousDelaytime;
        private double mPreviousGain;
        private RelayCommand mSaveAndCloseCommand;
        private RelayCommand mSaveSnapshotCommand;
        private RelayCommand mUpdateAndCloseCommand;
        #endregion

        /// <summary>
        /// The delay is rounded to an int with Convert.ToInt32, which rounds halves to even, e.g.
        /// 2.5 gives 2 and 3.5 gives 4, so the first delta starts from that rounded value.
        /// </summary>
        public GroupViewModel(Group group)
            : base(Guid.NewGuid())
        {
            mGroup = group;
            mPreviousDelaytime = Convert.ToInt32(group.DelayTime);
            mPreviousGain = group.Gain;
        }

        /// <summary>
        /// Gives a fresh group with a new ID and the name "New Group". It has no members until
        /// devices carry that ID.
        /// </summary>
        public GroupViewModel() 
            : this(new Group{ID=Guid.NewGuid(),Name="New Group"})
        { }

        #region Public Members

        /// <summary>
        /// A null or empty name is ignored, so this setter can't leave the group unnamed.
        /// </summary>
        public string Name
        {
            get { return mGroup.Name; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    return;

                mGroup.Name = value;
            }
        }


        public ICommand LoadSnapshotCommand
        {
            get { return mLoadSnapshotCommand ?? (mLoadSnapshotCommand = new RelayCommand(parm => LoadSnapshots())); }
        }

        public ICommand SaveSnapshotCommand
        {
            get { return mSaveSnapshotCommand ?? (mSaveSnapshotCommand = new RelayCommand(parm => SaveSnapshots())); }
        }

        public ICommand SaveAndCloseCommand
        {
            get { return mSaveAndCloseCommand ?? (mSaveAndCloseCommand = new RelayCommand(parm => SaveAndClose())); }
        }

        public ICommand UpdateAndCloseCommand
        {
            get { return mUpdateAndCloseCommand ?? (mUpdateAndCloseCommand = new RelayCommand(parm => UpdateAndClose())); }
        }

        /// <summary>
        /// The devices are changed before the group's stored delay, and only with the rounded
        /// value, e.g. 10.6 sends 11 while DelayTime keeps 10.6.
        /// </summary>
        public double GroupDelay
        {
            get { return mGroup.DelayTime; }
            set
            {
                if (value == mGroup.DelayTime)
                    return;

                SetGroupDelay(Convert.ToInt32(value));
                mGroup.DelayTime = value;
            }
        }

        /// <summary>
        /// Unlike delay and standby, this setter raises a change notification.
        /// </summary>
        public double GroupGain
        {
            get { return mGroup.Gain; }
            set
            {
                if (value == mGroup.Gain)
                    return;

                SetGroupGain(value);
                mGroup.Gain = value;
                SignalProperty("GroupGain");
            }
        }

        /// <summary>
        /// Sets the same absolute standby state on every member rather than a difference.
        /// </summary>
        public bool GroupStandbyAll
        {
            get { return mGroup.StandbyAll; }
            set
            {
                if (value == mGroup.StandbyAll)
                    return;

                SetStandbyAll(value);
                mGroup.StandbyAll = value;
            }
        }

        /// <summary>
        /// Meant for a new group: it is stored and also added to App.Manager.GroupCollection.
        /// UpdateAndClose is for a group already listed and only updates the repository.
        /// </summary>
        public void SaveAndClose()
        {
            //Save group
            var repository = IoC.Resolve<IGroupRepository>();
            repository.AddGroup(mGroup);
            App.Manager.GroupCollection.Add(mGroup);
            CloseCommand.Execute(null);
        }

        public void UpdateAndClose()
        {
            //Save group
            var repository = IoC.Resolve<IGroupRepository>();
            repository.UpdateGroup(mGroup);
            CloseCommand.Execute(null);
        }

        public void LoadSnapshots()
        {
            var openFileDialog = new OpenFileDialog
                                     {
                                         InitialDirectory =
                                             Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Presets"),
                                         Filter = "Snapshot Files(*.xml)|*.xml",
                                         CheckFileExists = true
                                     };

            // ShowDialog returns a nullable bool, and null counts as cancel here.
            if (openFileDialog.ShowDialog() ?? false)
            {
                try
                {
                    // A deferred query, so it is evaluated again against DeviceCollection for each
                    // preset entry.
                    IEnumerable<CDevice> amps = App.Manager.DeviceCollection.Where(device => device.GroupID == mGroup.ID);
                    XDocument doc = XDocument.Load(openFileDialog.FileName);
                    IEnumerable<XElement> presets =
                        doc.Elements("cobramote_snapshot").Elements("amps").Elements("amp");
                    // Single throws when no member has the entry's mac_address, when more than one
                    // does, or when the attribute is missing. The inner catch logs that and moves
                    // on to the next entry. The outer catch handles a file that can't be read or
                    // parsed.
                    presets.ForEach(ss => { try {amps.Single(x => x.MacAddress == ss.Attribute("mac_address").Value).LoadSnapshot(ss); } catch (Exception x) { new NLogLoggerService().Error("Error loading snapshot.", x); } });
                }
                catch (Exception ex)
                {
                    var logger = new NLogLoggerService();
                    logger.Error("Error loading snapshot.", ex);
                }
            }
        }

        /// <summary>
        /// Rebuilds the stored MAC address list from the current members, then adds the group. The
        /// list is cleared first so amps that left the group are dropped.
        /// </summary>
        internal void SaveGroup()
        {
            IEnumerable<string> idSet = App.Manager.DeviceCollection.Where(device => device.GroupID == mGroup.ID).Select(device => device.MacAddress);
            mGroup.AmpMacAddressSet.Clear();
            mGroup.AmpMacAddressSet.AddRange(idSet);
            var repository = IoC.Resolve<IGroupRepository>();
            repository.AddGroup(mGroup);
        }

        public void SaveSnapshots()
        {
            var sfd = new SaveFileDialog
                          {
                              InitialDirectory = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Presets"),
                              Filter = "Snapshot Files(*.xml)|*.xml",
                              OverwritePrompt = true
                          };

            // Returns on cancel. Otherwise the file is written with the group's current members.
            if (sfd.ShowDialog() == false)
                return;
            IEnumerable<CDevice> amps = App.Manager.DeviceCollection.Where(device => device.GroupID == mGroup.ID);
                SaveGroupSnapshots(sfd.FileName, amps);
        }
        #endregion

        #region Private Methods

        protected virtual void SetGroupDelay(int delayTime)
        {
            IEnumerable<CDevice> amps = App.Manager.DeviceCollection.Where(device => device.GroupID == mGroup.ID);

            // Example: moving from 10 to 15 adds 5 to every member's delay, keeping each amp's own
            // offset. The previous value starts at the group's stored delay, so the first change
            // applies only the difference from it.
            int delta = delayTime - mPreviousDelaytime;
            mPreviousDelaytime = delayTime;
            amps.ForEach(device => device.GetControl<AmpControls.DelayControl>("Delay").Delay += delta);
        }

        protected virtual void SetGroupGain(double gain)
        {
            IEnumerable<CDevice> amps = App.Manager.DeviceCollection.Where(device => device.GroupID == mGroup.ID);
            // Same difference scheme as delay but in doubles, e.g. moving from 0.5 to 2.0 adds 1.5
            // to each member's gain.
            double delta = gain - mPreviousGain;
            mPreviousGain = gain;
            amps.ForEach(device => device.GetControl<AmpControls.GainControl>("DspGain").Gain += delta);
        }

        protected virtual void SetStandbyAll(bool standby)
        {
            IEnumerable<CDevice> amps = App.Manager.DeviceCollection.Where(device => device.GroupID == mGroup.ID);
            amps.ForEach(device => device.GetControl<AmpControls.GpioControl>("Monitor").StandbyAll = standby);
        }

        private static IEnumerable<XElement> GetPresetValues(IEnumerable<CDevice> devices)
        {
            // Each amp element carries the MAC address attribute that LoadSnapshots matches on,
            // with the device's preset as its content.
            return devices.Select(device => new XElement("amp",
                                                         new XAttribute("mac_address", device.MacAddress),
                                                         device.GetPreset()));
        }

        private static XElement GetInfoSection()
        {
            // The date uses the current culture's short date format. LoadSnapshots does not read
            // this section.
            return new XElement("snapshot_info",
                                new XElement("dsp_version", 20),
                                new XElement("date_created", DateTime.Now.ToShortDateString()));
        }

        private static XElement CreatePreset(XElement infoSection, IEnumerable<XElement> presetValues)
        {
            // Builds the cobramote_snapshot/amps/amp layout that LoadSnapshots reads. ToArray runs
            // the device query here, and an empty group yields an empty amps element.
            return new XElement("cobramote_snapshot",
                                infoSection,
                                new XElement("amps", presetValues.ToArray()));
        }

        /// <summary>
        /// Failures are logged only, and the user gets no message.
        /// </summary>
        private static void SaveGroupSnapshots(string filename, IEnumerable<CDevice> devices)
        {
            try
            {
                var doc =
                    new XDocument(CreatePreset(GetInfoSection(), GetPresetValues(devices)));
                doc.Save(filename);
            }
            catch (Exception ex)
            {
                var logger = new NLogLoggerService();
                logger.Error("Error saving preset.", ex);
            }
        }
        #endregion
    }
}
