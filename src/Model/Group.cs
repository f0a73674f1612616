/*
 * Holds one device group: its name, gain, delay, standby flag and the amplifier MAC addresses it
 * contains, with identity defined by ID.
 */
namespace CobraMote.Model
{
    using System;
    using System.Collections.Generic;

    public sealed class Group
    {
        public Group()
        {
            // Starts with an empty list, so a new group can be enumerated without a null check.
            AmpMacAddressSet = new List<string>();
        }

        public List<string> AmpMacAddressSet { get; set; }

        public double DelayTime { get; set; }

        public double Gain { get; set; }
        
        /// <summary>
        /// Not generated here: a new Group has Guid.Empty until the caller sets it, and all such
        /// groups compare equal.
        /// </summary>
        public Guid ID { get; set; }
        public string Name { get; set; }

        public bool StandbyAll { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            if (obj is Group)
            {
                Group group = (Group)obj;
                return group.ID == ID;
            }

            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return ID.GetHashCode();
        }
    }
}
