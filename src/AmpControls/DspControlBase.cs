using System.Xml.Linq;
using CobraMote.CobraMoteDevice;
using CobraMote.CobraNetControls;
using CobraMote.Device;
using CobraMote.Infrastructure;

namespace CobraMote.AmpControls
{
    /// <summary>
    /// Base of the amplifier's DSP blocks. Each block knows its device's address and its control
    /// name, and sends its changed values to the device through the program's IDeviceService.
    /// </summary>
    public abstract class DspControlBase : DeviceBase
    {
        private readonly string mIpAddress;

        protected DspControlBase(string ipAddress)
        {
            mIpAddress = ipAddress;
        }

        protected DspControlBase(string ipAddress, string controlName)
            : this(ipAddress)
        {
            ControlName = controlName;
        }

        public string ControlName { get; private set; }

        /// <summary>
        /// The block's part of a preset; blocks with settings to keep override it.
        /// </summary>
        public virtual XElement GetControlPreset()
        {
            return new XElement("dsp_element", new XAttribute("title", ControlName));
        }

        /// <summary>
        /// Signals every property, so bound views read all values again.
        /// </summary>
        public abstract void RefreshValues();

        /// <summary>
        /// Names a property of this block, as ControlName_name.
        /// </summary>
        protected string CreateControlName(string name)
        {
            return ControlName + "_" + name;
        }

        /// <summary>
        /// Writes one property to the device under its control name.
        /// </summary>
        protected void UpdateDevice(DeviceProperty property)
        {
            var deviceService = IoC.Resolve<IDeviceService>();

            if (property.IsStringProperty)
            {
                deviceService.SetSnmpStringValue(mIpAddress, property.ControlName, property.StringValue);
            }
            else
            {
                deviceService.SetSnmpIntValue(mIpAddress, property.ControlName, property.RawValue);
            }
        }

        /// <summary>
        /// Writes several values to the device in one request.
        /// </summary>
        protected void UpdateDevice(CobraNetControlValues values)
        {
            IoC.Resolve<IDeviceService>().SetSnmpIntValues(mIpAddress, values);
        }
    }
}
