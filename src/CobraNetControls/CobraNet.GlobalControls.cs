/*
 * Collects raw control values keyed by control name, keeping the first value seen for each name.
 */
using System.Collections.Concurrent;
using CobraMote.CobraNet;

namespace CobraMote.CobraNetControls
{
    public class CobraNetControlValues
    {
        public ConcurrentDictionary<string, int> ControlValues { get; private set; }

        public CobraNetControlValues()
        {
            ControlValues = new ConcurrentDictionary<string, int>();
        }

        public void AddValues(DeviceProperty property)
        {
            // A later property with an existing name is ignored, so values are never updated here;
            // changing one requires writing to ControlValues directly.
            if (!ControlValues.ContainsKey(property.ControlName))
            {
                ControlValues.TryAdd(property.ControlName, property.RawValue);
            }
        }
    }
}
