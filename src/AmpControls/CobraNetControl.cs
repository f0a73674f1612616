/*
 * Mirrors the network-interface settings of a device: its name, location, and the transmit and
 * receive bundle numbers with their active flags. Location and the two bundle numbers can be
 * written and are sent with UpdateDevice. The name and the active flags are read-only here and
 * change only when SetControlValues or SetControlStatus copy in values from the device. Status
 * updates are throttled to one per second, while full loads are applied at once.
 */
using System;
using System.Reflection;
using System.Xml.Linq;
using CobraMote.CobraNetControls;
using CobraMote.Controls;

namespace CobraMote.AmpControls
{
    public class CobraNetControl : DspControlBase
    {
        private readonly DeviceProperty mLocation;
        private readonly DeviceProperty mName;
        private readonly DeviceProperty mReceiverActive;
        private readonly DeviceProperty mReceiverBundle;
        private readonly DeviceProperty mTransmitterActive;
        private readonly DeviceProperty mTransmitterBundle;
        /// <summary>
        /// Starts at construction time, so status calls in the first second after construction are
        /// dropped as well.
        /// </summary>
        private DateTime mLastRead = DateTime.Now;

        public CobraNetControl(string ipAddress, string controlName)
            : base(ipAddress)
        {
            // Unlike the other controls, these property names carry no control-name prefix.
            mName = new DeviceProperty("Name");
            mLocation = new DeviceProperty("Location");
            mTransmitterBundle = new DeviceProperty("TransmitterBundle", 0);
            mTransmitterActive = new DeviceProperty("TransmitterActive", 0);
            mReceiverBundle = new DeviceProperty("ReceiverBundle", 0);
            mReceiverActive = new DeviceProperty("ReceiverActive", 0);
            PropertyPublisher.Register(new[] { mName, mLocation, mTransmitterBundle, mTransmitterActive, mReceiverBundle, mReceiverActive });
        }

        #region Properties

        public virtual string Location
        {
            get { return mLocation.StringValue; }
            set
            {
                // A write that matches the stored text is skipped, so no device update or
                // notification happens.
                if (mLocation.StringValue.Equals(value)) return;
                mLocation.StringValue = value;
                UpdateDevice(mLocation);
                SignalProperty("Location");
            }
        }

        public virtual string Name
        {
            get { return mName.StringValue; }
        }

        public virtual bool ReceiverActive
        {
            // Any nonzero raw value counts as active, and the same holds for TransmitterActive.
            get { return mReceiverActive.RawValue != 0; }
        }

        public virtual int ReceiverBundle
        {
            get { return mReceiverBundle.RawValue; }
            set
            {
                if (mReceiverBundle.RawValue == value) return;
                mReceiverBundle.RawValue = value;
                UpdateDevice(mReceiverBundle);
                SignalProperty("ReceiverBundle");
            }
        }

        public virtual bool TransmitterActive
        {
            get { return mTransmitterActive.RawValue != 0; }
        }

        public virtual int TransmitterBundle
        {
            get { return mTransmitterBundle.RawValue; }
            set
            {
                if (mTransmitterBundle.RawValue == value) return;
                mTransmitterBundle.RawValue = value;
                UpdateDevice(mTransmitterBundle);
                SignalProperty("TransmitterBundle");
            }
        }

        #endregion

        /// <summary>
        /// Accepts at most one status update per second and discards the rest without queueing
        /// them. If an update is accepted at time T, a call at T+800 ms is dropped, a call at
        /// exactly T+1000 ms is still dropped because of the &lt;=, and a later one is accepted.
        /// </summary>
        public void SetControlStatus(int iTransmitterActive, int iReceiverActive)
        {
            if (DateTime.Now <= mLastRead.AddMilliseconds(1000))
                return;
            mLastRead = DateTime.Now;

            mTransmitterActive.RawValue = iTransmitterActive;
            mReceiverActive.RawValue = iReceiverActive;
            SignalProperty(new[] { "TransmitterActive", "ReceiverActive" });
        }

        /// <summary>
        /// Copies a full snapshot into the properties without sending anything back to the device,
        /// then signals all six names. It neither checks nor resets the throttle timestamp.
        /// </summary>
        public void SetControlValues(GlobalInfo globalInfo)
        {
            mName.StringValue = globalInfo.Name;
            mLocation.StringValue = globalInfo.Location;
            mTransmitterBundle.RawValue = globalInfo.TransmitterBundle;
            mTransmitterActive.RawValue = globalInfo.TransmitterActive;
            mReceiverBundle.RawValue = globalInfo.ReceiverBundle;
            mReceiverActive.RawValue = globalInfo.ReceiverActive;
            SignalProperty(new[] { "Name", "Location", "TransmitterBundle", "TransmitterActive", "ReceiverBundle", "ReceiverActive" });
        }

        public override XElement GetControlPreset()
        {
            throw new NotImplementedException();
        }

        public override void RefreshValues()
        {
            // Signals every public property name found by reflection, including the read-only
            // ones.
            var type = typeof(CobraNetControl);
            var propertyInfos = type.GetProperties();

            foreach (var propertyInfo in propertyInfos)
            {
                SignalProperty(propertyInfo.Name);
            }
        }
    }
}
