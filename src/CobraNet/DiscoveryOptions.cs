/*
 * Carries the adapter choice and the IP address range used to set up discovery, filled either from
 * global settings or one property at a time.
 */
using CobraMote.Model;

namespace CobraMote.CobraNet
{
    public class DiscoveryOptions
    {
        public DiscoveryOptions()
        {
        }

        /// <summary>
        /// The settings' ManageIPAddress feeds ManageIPAddresses; a null settings throws
        /// NullReferenceException on the first read.
        /// </summary>
        public DiscoveryOptions(AbstractGlobalSettings settings)
        {
            AdapterIndex = settings.AdapterIndex;
            ManageIPAddresses = settings.ManageIPAddress;
            IPAddressFrom = settings.IPAddressFrom;
            IPAddressTo = settings.IPAddressTo;
        }

        public int AdapterIndex { get; set; }
        public bool ManageIPAddresses { get; set; }
        public string IPAddressFrom { get; set; }
        public string IPAddressTo { get; set; }

        /// <summary>
        /// Copies all four values into a new instance, so later writes to one, such as those
        /// DiscoveryService makes, leave the other unchanged.
        /// </summary>
        public DiscoveryOptions Clone()
        {
            return new DiscoveryOptions
                       {
                           AdapterIndex = this.AdapterIndex,
                           ManageIPAddresses = this.ManageIPAddresses,
                           IPAddressFrom = this.IPAddressFrom,
                           IPAddressTo = this.IPAddressTo
                       };
        }
    }
}
