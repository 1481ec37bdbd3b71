/*
 * Base for data objects that raise change notifications: NotifyPropertyChanged fires
 * PropertyChanged with the given property name, and derived classes call OnRequestClose to fire
 * RequestClose with empty arguments.
 */
using System;
using System.ComponentModel;

namespace SmdrParserPlugin.Data
{
    [Serializable]
    public class BaseNotifier : INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion // INotifyPropertyChanged Members

        #region Closing

        public event EventHandler RequestClose;

        protected virtual void OnRequestClose()
        {
            // Copying the delegate to a local first means a handler removed between the null check
            // and the call cannot cause a null invocation.
            EventHandler handler = this.RequestClose;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        #endregion // Closing
    }
}
