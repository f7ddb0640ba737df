/*
 * Holds the descriptive settings of one window as bindable properties: title, type, style, owner,
 * UI definition, a selection flag and a delete setting. All are strings except the bool selection
 * flag. Each setter stores its backing field and then raises PropertyChanged with that property's
 * name, so listeners such as WPF bindings read the value again. Every assignment raises the event,
 * even when the new value equals the old one.
 */
using System.ComponentModel.DataAnnotations;
using System.Data.SqlClient;
using System.Runtime.CompilerServices;

using CommonServiceLocator;

using System.ComponentModel;
using System.Windows;


namespace DalneTec.DALTATO.Common
{
    public class SbWindow : INotifyPropertyChanged
    {
        private string _title;
        private string _windowType;
        private string _windowStyle;
        private string _windowOwner;
        private string _uiDefinition;
        private bool _isSelect;
        private string _canUserDeleteWindow;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                // The literal must match the property name exactly, because listeners match on
                // this string; renaming the property without changing it would stop their updates.
                OnPropertyChanged("Title");
            }
        }
        public string WindowType
        {
            get
            {
                return _windowType;
            }
            set
            {
                _windowType = value;
                OnPropertyChanged("WindowType");
            }
        }
        public string WindowStyle
        {
            get
            {
                return _windowStyle;
            }
            set
            {
                _windowStyle = value;
                OnPropertyChanged("WindowStyle");
            }
        }
        public string WindowOwner
        {
            get
            {
                return _windowOwner;
            }
            set
            {
                _windowOwner = value;
                OnPropertyChanged("WindowOwner");
            }
        }
        public string UiDefinition
        {
            get
            {
                return _uiDefinition;
            }
            set
            {
                _uiDefinition = value;
                OnPropertyChanged("UiDefinition");
            }
        }
        public bool IsSelect
        {
            get
            {
                return _isSelect;
            }
            set
            {
                _isSelect = value;
                OnPropertyChanged("IsSelect");
            }
        }
        public string CanUserDeleteWindow
        {
            get
            {
                return _canUserDeleteWindow;
            }
            set
            {
                _canUserDeleteWindow = value;
                OnPropertyChanged("CanUserDeleteWindow");
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // The null check skips the call when nothing has subscribed, since invoking a null
            // event would throw NullReferenceException.
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        /// <summary>
        /// Raised after the backing field has changed, so a handler that reads the property sees
        /// the new value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
