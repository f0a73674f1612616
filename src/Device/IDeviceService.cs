using System.Collections.Generic;
using System.Collections.ObjectModel;
using CobraMote.CobraMoteDevice;
using CobraMote.CobraNetControls;
using CobraMote.Model;

namespace CobraMote.Device
{
    /// <summary>
    /// The program's access to the amplifiers: discovery, the known devices and groups, and SNMP
    /// writes by control name. The Set methods return true on failure.
    /// </summary>
    public interface IDeviceService
    {
        ObservableCollection<CDevice> DeviceCollection { get; }

        ObservableCollection<Group> GroupCollection { get; }

        void NotifyStatusText(string message);

        void ReadManufacturerValues(string ipAddress);

        bool SetSnmpIntValue(string ipAddress, string controlName, int iValue);

        bool SetSnmpIntValues(string ipAddress, CobraNetControlValues cnValues);

        bool SetSnmpStringValue(string ipAddress, string controlName, string sValue);

        void ScanNetwork(UserMode currentUsermode);

        List<string> GetAdapterList();

        void ReInitializeCobraNetAdapters();
    }
}
