using System.Collections.Generic;

namespace CobraMote.CobraNet
{
    /// <summary>
    /// Finds the devices on the audio network through one network adapter.
    /// </summary>
    public interface IDiscoveryService
    {
        void Connect();

        List<string> GetAdapterList();

        DiscoDevice[] GetCobraNetDevices();

        void Dispose();
    }
}
