/*
 * Keeps one process-wide registry of DeviceProperty objects keyed by control name, so a value
 * published by name lands in the registered object's RawValue.
 */
using System.Collections.Concurrent;

namespace CobraMote.CobraNetControls
{
    public class PropertyPublisher
    {
        private static readonly ConcurrentDictionary<string, DeviceProperty> InternalStorage = new ConcurrentDictionary<string, DeviceProperty>();

        public static void Register(DeviceProperty propertyToRegister)
        {
            DeviceProperty value;

            lock(InternalStorage)
            {
                // The first property registered under a name wins, and later ones with that name
                // are ignored. A null ControlName makes the dictionary throw
                // ArgumentNullException.
                if (!InternalStorage.TryGetValue(propertyToRegister.ControlName, out value))
                {
                    InternalStorage.TryAdd(propertyToRegister.ControlName, propertyToRegister);
                }
            }
        }

        public static void Register(params DeviceProperty[] properties)
        {
            foreach(DeviceProperty property in properties)
            {
                Register(property);
            }
        }

        public static void Publish(string controlName, int value)
        {
            DeviceProperty outValue;

            // A name with nothing registered is dropped without error.
            if (InternalStorage.TryGetValue(controlName, out outValue))
            {
                InternalStorage[controlName].RawValue = value;
            }
        }
    }
}
