/*
 * Keeps the device groups in a list in memory and mirrors every change to an XML file beside the
 * executable. The constructor reads that file once. AddGroup, UpdateGroup and DeleteGroup edit the
 * list and then rewrite the whole file, while ContainsGroup and GetGroupList only read the list.
 * Groups are matched by ID throughout, and after construction a group with the fixed global ID is
 * present.
 */
namespace CobraMote.Model
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;

    using CobraMote.Infrastructure;

    public class GroupRepository : IGroupRepository
    {
        public static Guid GlobalGroupID = new Guid("4A9D4D04-EDCC-488c-AA10-007B0A1156C1");
        private const string GroupID = "4A9D4D04-EDCC-488c-AA10-007B0A1156C1";
        private readonly string mDataFile;
        private List<Group> mGroupList;

        public GroupRepository()
        {
            // Must be set before LoadGroups runs, since Deserialize reads this path and AddGroup
            // writes it.
            mDataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceGroups.xml.sdf");
            LoadGroups();
        }

        private void LoadGroups()
        {
            mGroupList = new List<Group>();
            Deserialize();
        }

        public override void AddGroup(Group groupToAdd)
        {
            if (groupToAdd == null)
            {
                throw new ArgumentNullException("groupToAdd");
            }

            // Contains uses Group.Equals, which compares IDs, so a group whose ID is already
            // stored replaces the stored one in place rather than being added twice.
            if (!mGroupList.Contains(groupToAdd))
            {
                mGroupList.Add(groupToAdd);
            }
            else
            {
                mGroupList[mGroupList.FindIndex(storedGroup => storedGroup.ID == groupToAdd.ID)] = groupToAdd;
            }

            Serialize();
        }

        public override void UpdateGroup(Group groupToUpdate)
        {
            if (groupToUpdate == null)
            {
                throw new ArgumentNullException("groupToUpdate");
            }

            // A group whose ID is not stored is ignored, with no error and no write.
            if (!mGroupList.Contains(groupToUpdate))
            {
                return;
            }

            mGroupList[mGroupList.FindIndex(storedGroup => storedGroup.ID == groupToUpdate.ID)] = groupToUpdate;
            Serialize();
        }

        public override void DeleteGroup(Group groupToDelete)
        {
            if (groupToDelete == null)
            {
                throw new ArgumentNullException("groupToDelete");
            }

            if (!mGroupList.Contains(groupToDelete))
            {
                return;
            }

            // RemoveAll matches on ID, so the stored object is removed even when the argument is a
            // different instance with the same ID.
            if (mGroupList.RemoveAll(storedGroup => storedGroup.ID == groupToDelete.ID) > 0)
            {
                Serialize();
            }
        }

        public override bool ContainsGroup(Group groupToFind)
        {
            if (groupToFind == null)
            {
                throw new ArgumentNullException("groupToFind");
            }

            return mGroupList.Any(storedGroup => storedGroup.ID == groupToFind.ID);
        }

        public override IEnumerable<Group> GetGroupList()
        {
            // A new list, so callers cannot add or remove stored groups, but it holds the stored
            // Group objects; changing one alters memory without writing the file until the next
            // Serialize.
            return new List<Group>(mGroupList);
        }

        private void Serialize()
        {
            try
            {
                // Each group becomes a deviceGroup element with id, name, gain, delayTime and
                // standbyAll attributes and a devices child holding one device element per MAC
                // address.
                var xml = new XDocument(
                    new XDeclaration("1.0", "utf-8", "yes"),
                    new XElement("groups",
                        from deviceGroup in mGroupList
                        select new XElement("deviceGroup",
                                  new XAttribute("id", deviceGroup.ID),
                                  new XAttribute("name", deviceGroup.Name),
                                  new XAttribute("gain", deviceGroup.Gain),
                                  new XAttribute("delayTime", deviceGroup.DelayTime),
                                  new XAttribute("standbyAll", deviceGroup.StandbyAll),
                        new XElement("devices",
                        from device in deviceGroup.AmpMacAddressSet
                        select new XElement("device", new XAttribute("macAddress", device))
                        ))));
                // XAttribute throws for a null value, so a group with a null Name stops the whole
                // write and ends in the catch below.
                xml.Save(mDataFile);
            }
            catch (Exception x)
            {
                // Write errors are logged and swallowed; the in-memory list keeps the change even
                // though the file does not.
                var logService = new NLogLoggerService();
                logService.Error("Error writing device group list.", x);
            }
        }

        private void Deserialize()
        {
            if (File.Exists(mDataFile))
            {
                try
                {
                    XDocument config = XDocument.Load(mDataFile);

                    // The query runs lazily inside the foreach below, so a malformed group throws
                    // partway through and the groups read before it stay in the list.
                    IEnumerable<Group> actualGroups = from deviceGroup in config.Descendants("deviceGroup")
                        select new Group
                               {
                                   // A missing id, gain, delayTime or standbyAll attribute, or a
                                   // missing devices element, throws here and is caught below; a
                                   // missing name just leaves Name null.
                                   ID = new Guid((string)deviceGroup.Attribute("id")),
                                   Name = (string)deviceGroup.Attribute("name"),
                                   Gain = (double)deviceGroup.Attribute("gain"),
                                   DelayTime = (double)deviceGroup.Attribute("delayTime"),
                                   StandbyAll = (bool)deviceGroup.Attribute("standbyAll"),
                                   AmpMacAddressSet = (from device in deviceGroup.Element("devices").Descendants("device") select (string) device.Attribute("macAddress")).ToList()
                               };

                    foreach (Group actualGroup in actualGroups)
                    {
                        mGroupList.Add(actualGroup);
                    }
                }
                catch (Exception x)
                {
                    var logService = new NLogLoggerService();
                    logService.Error("Error reading device group list.", x);
                }
            }

            // On first run, or when the file lacks it, the global group is created with zero gain
            // and delay and saved through AddGroup, which also creates the file.
            if (mGroupList.Exists(groupToFind => groupToFind.ID == new Guid(GroupID)))
            {
                return;
            }

            AddGroup(new Group
                     {
                         ID = new Guid(GroupID),
                         Name = "Global Group",
                         DelayTime = 0,
                         Gain = 0,
                         StandbyAll = false
                     });
        }
    }
}
