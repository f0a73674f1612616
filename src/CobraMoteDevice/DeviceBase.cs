/*
 * Raises PropertyChanged for subclasses, one event per name passed to SignalProperty, with a
 * debug-only check that a name is a real property.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace CobraMote.CobraMoteDevice
{
    public class DeviceBase : INotifyPropertyChanged
    {
        /// <summary>
        /// The private setter leaves this false unless a subclass overrides it.
        /// </summary>
        protected virtual bool ThrowOnInvalidPropertyName { get; private set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Calls to this method are removed from builds without DEBUG.
        /// </summary>
        [DebuggerStepThrough]
        [Conditional("DEBUG")]
        public void VerifyPropertyName(string propertyName)
        {
            // Empty names pass, as they mean all properties changed.
            if (string.IsNullOrEmpty(propertyName))
                return;
            // Verify that the property name matches a real,  
            // public, instance property on this object.
            if (TypeDescriptor.GetProperties(this)[propertyName] != null)
                return;

            String msg = "Invalid property name: " + propertyName;

            if (this.ThrowOnInvalidPropertyName)
                throw new Exception(msg);
        }

        protected virtual void SignalProperty(string propertyName)
        {
            // The local copy cannot turn null if a listener unsubscribes between the check and the
            // call.
            PropertyChangedEventHandler new_event = PropertyChanged;

            if (new_event == null)
                return;

            var args = new PropertyChangedEventArgs(propertyName);
            new_event(this, args);
        }

        protected virtual void SignalProperty(params string[] propertyNames)
        {
            // SignalProperty("A", "B") raises A, then B.
            foreach (string str in propertyNames)
            {
                SignalProperty(str);
            }
        }
    }
}
