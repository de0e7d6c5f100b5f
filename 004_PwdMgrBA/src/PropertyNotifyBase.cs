/*
 * Base class for bindable view models: a derived class calls OnPropertyChanged with a property
 * name to raise PropertyChanged, and the call does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace PwdMgrBA
{
    public abstract class PropertyNotifyBase : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        protected PropertyNotifyBase()
        {
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);
                PropertyChanged(this, e);
            }
        }
    }
}
