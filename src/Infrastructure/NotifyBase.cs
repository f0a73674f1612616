/*
 * Base for bindable objects: derived classes call Signal with a property name to raise
 * PropertyChanged, which starts with an empty handler so raising needs no subscriber.
 */
using System.ComponentModel;
using System.Windows;

namespace CobraMote.Infrastructure
{
    public abstract class NotifyBase : INotifyPropertyChanged
    {
        #region Public
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion

        #region Public Methods
        public void Signal(string propertyName)
        {
            // Null or empty names are dropped without raising anything.
            if (string.IsNullOrEmpty(propertyName))
            { return; }

            if (PropertyChanged == null)
            { return; }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
