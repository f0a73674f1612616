/*
 * Wraps the discovery library's Manager: the constructor reads the adapter list, picks one adapter
 * by index and starts it, after which GetCobraNetDevices walks that adapter's device list into
 * DiscoDevice objects. When IP address management is on, the adapter gets the configured range and
 * is told to auto-assign and send reservations. Range ends that fail validation are overwritten in
 * the options object passed in, so the caller's options end up showing the values in effect.
 * Dispose only drops the references.
 */
namespace CobraMote.CobraNet
{
    using System;
    using System.Collections.Generic;

    using global::CobraNet.PACNDisco;

    using CobraMote.Infrastructure;

    public class DiscoveryService : IDiscoveryService, IDisposable
    {
        private readonly StringVector mAdapterList;
        private readonly DiscoveryOptions mDiscoveryOptions;
        private Manager mManager;
        private Adapter mAdapter;

        public DiscoveryService(DiscoveryOptions options)
        {
            if (options == null) throw new ArgumentNullException("options");
            mDiscoveryOptions = options;
            mManager = new Manager();
            mAdapterList = mManager.adapters;
            Connect();
        }

        public void Connect()
        {
            // An index past the end falls back to the first adapter, e.g. AdapterIndex 3 with two
            // adapters picks index 0.
            var index = mDiscoveryOptions.AdapterIndex > mAdapterList.length - 1 ? 0 : mDiscoveryOptions.AdapterIndex;
            var name = mAdapterList.at(index);
            mAdapter = mManager.adapter_get(name);
            SetAdapterEnvironment();
        }

        public List<string> GetAdapterList()
        {
            var count = mAdapterList.length;
            var targetList = new List<string>(count);

            for (var i = 0; i < count; i++)
            {
                targetList.Add(mAdapterList.at(i));
            }

            return targetList;
        }

        public DiscoDevice[] GetCobraNetDevices()
        {
            var device = mAdapter.device_first();
            var discoDevices = new List<DiscoDevice>();

            // The list ends at a device whose valid flag is false, and device_next takes the
            // previous device as its cursor.
            while (device.valid)
            {
                discoDevices.Add(new DiscoDevice(device.mac, device.ip, device.age));
                device = mAdapter.device_next(device);
            }

            return discoDevices.ToArray();
        }

        private void SetAdapterEnvironment()
        {
            if (mAdapter == null) return;
            // The range values are written to the adapter inside ValidateAdapterEnvironment, so
            // they are in place before start is called.
            var value = ValidateAdapterEnvironment();
            mAdapter.autoassign = value;
            mAdapter.send_reservation = value;
            mAdapter.start();
        }

        /// <summary>
        /// Returns whether the adapter should auto-assign. A valid range end is pushed to the
        /// adapter, and an invalid one is replaced in the options by the adapter's value:
        /// ip_start_default for the start, ip_end for the end.
        /// </summary>
        private bool ValidateAdapterEnvironment()
        {
            if (!mDiscoveryOptions.ManageIPAddresses) return false;
            
            if (Utilities.ValidateIP(mDiscoveryOptions.IPAddressFrom))
            {
                mAdapter.ip_start = mDiscoveryOptions.IPAddressFrom;
            }
            else
            {
                mDiscoveryOptions.IPAddressFrom = mAdapter.ip_start_default;
            }
            if (Utilities.ValidateIP(mDiscoveryOptions.IPAddressTo))
            {
                mAdapter.ip_end = mDiscoveryOptions.IPAddressTo;
            }
            else
            {
                mDiscoveryOptions.IPAddressTo = mAdapter.ip_end;
            }

            return true;
        }

        public void Dispose()
        {
            mAdapter = null;
            mManager = null;
        }
    }
}
