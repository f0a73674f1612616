// Stand-in for the CobraNet SDK's discovery library (CobraNet.PACNDisco): a plain replacement that
// lists this machine's network interfaces as adapters and reports the devices named in the
// COBRANET_DEVICES environment variable, since a stand-in cannot see a real CobraNet network.
namespace CobraNet.PACNDisco
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.NetworkInformation;
    using System.Net.Sockets;

    /// <summary>
    /// A read-only list of strings, indexed from 0.
    /// </summary>
    public class StringVector
    {
        private readonly List<string> mItems;

        internal StringVector(IEnumerable<string> items)
        {
            mItems = items.ToList();
        }

        public int length
        {
            get { return mItems.Count; }
        }

        public string at(int index)
        {
            return mItems[index];
        }
    }

    /// <summary>
    /// Entry point of the discovery library: one adapter per network interface of this machine.
    /// </summary>
    public class Manager
    {
        private readonly Dictionary<string, NetworkInterface> mInterfaces;

        public Manager()
        {
            mInterfaces = new Dictionary<string, NetworkInterface>();
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                mInterfaces[networkInterface.Name] = networkInterface;
            }

            adapters = new StringVector(mInterfaces.Keys);
        }

        public StringVector adapters { get; private set; }

        public Adapter adapter_get(string name)
        {
            NetworkInterface networkInterface;
            return mInterfaces.TryGetValue(name, out networkInterface) ? new Adapter(networkInterface) : null;
        }
    }

    /// <summary>
    /// One adapter. The address range and flags are stored as given; the devices come from
    /// COBRANET_DEVICES, a list of MAC=IP pairs such as "0011AABBCCDD=127.0.0.2,0011AABBCCDE=127.0.0.3".
    /// </summary>
    public class Adapter
    {
        public const string DevicesVariable = "COBRANET_DEVICES";

        private List<Device> mDevices = new List<Device>();

        internal Adapter(NetworkInterface networkInterface)
        {
            var address = networkInterface.GetIPProperties().UnicastAddresses
                .Select(unicast => unicast.Address)
                .FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);

            ip_start_default = address == null ? "0.0.0.0" : address.ToString();
            ip_end = ip_start_default;
        }

        public bool autoassign { get; set; }

        public bool send_reservation { get; set; }

        public string ip_start { get; set; }

        public string ip_start_default { get; private set; }

        public string ip_end { get; set; }

        public void start()
        {
            // Nothing to start here: device_first reads the device list each time it is called.
        }

        /// <summary>
        /// Reads the device list afresh and returns its first record; a record with valid false
        /// ends the walk.
        /// </summary>
        public Device device_first()
        {
            var setting = Environment.GetEnvironmentVariable(DevicesVariable) ?? string.Empty;
            mDevices = setting.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(pair => pair.Split('='))
                .Where(parts => parts.Length == 2)
                .Select((parts, index) => new Device(index, parts[0].Trim(), parts[1].Trim()))
                .ToList();

            return GetDevice(0);
        }

        public Device device_next(Device device)
        {
            return GetDevice(device.index + 1);
        }

        private Device GetDevice(int index)
        {
            return index < mDevices.Count ? mDevices[index] : new Device(index, string.Empty, "0.0.0.0") { valid = false };
        }
    }

    /// <summary>
    /// One discovered device.
    /// </summary>
    public class Device
    {
        internal Device(int deviceIndex, string macAddress, string ipAddress)
        {
            index = deviceIndex;
            mac = macAddress;
            ip = ipAddress;
            valid = true;
            age = 0;
        }

        internal int index { get; private set; }

        public bool valid { get; internal set; }

        public string mac { get; private set; }

        public string ip { get; private set; }

        public int age { get; private set; }
    }
}
