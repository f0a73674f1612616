/*
 * Groups child data views under one display name, copying the given children into an observable
 * collection so a bound view sees later additions.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using CobraMote.CobraMoteDevice;

namespace CobraMote.DataViews
{
    public sealed class ParentDataView : AbstractDataView
    {
        private readonly CDevice mDevice;
        
        public ParentDataView(CDevice device, string displayName, IEnumerable<AbstractDataView> children)
        {
            mDevice = device;
            DisplayName = displayName;
            // A null children sequence makes the collection constructor throw
            // ArgumentNullException.
            Children = new ObservableCollection<AbstractDataView>(children);
        }

        private void LoadControls()
        {
            Children.Add(new DelayDataView(mDevice, "EntryDelay", "3ms DSP Entry Delay"));
            Children.Add(new CompressorDataView(mDevice, "ExitCompressor", "Exit Compressor"));
        }
    }
}
