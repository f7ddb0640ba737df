/*
 * Tracks the logged files that have been opened and which one is selected. Setting LogFile
 * deselects every item, then reselects an existing item with the same name or adds a new one. Each
 * item raises IsFileSelected whenever IsSelected is set. This view model forwards true selections
 * through CSVFileLoaded and records the selected item's name.
 */
using System;
using System.Linq;
using Telerik.Windows.Data;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class LoggedFileListViewModel : MessageViewModel
    {
        public event EventHandler<bool> CSVFileLoaded;
        public LoggedFileListViewModel() : base()
        {
            _logFileItems = new RadObservableCollection<LoggedFileItem>();
        }

        #region - Properties -
        private string _logFile;
        public string LogFile
        {
            get { return _logFile; }
            set
            {
                _logFile = value;
                // The list is updated before LogFile's change notification is raised.
                AddToFileItemList();
                RaisePropertyChanged( "LogFile" );
            }
        }
        private RadObservableCollection<LoggedFileItem> _logFileItems;
        public RadObservableCollection<LoggedFileItem> LogFileItems
        {
            get { return _logFileItems; }
            set
            {
                _logFileItems = value;
                RaisePropertyChanged( "LogFileItems" );
            }
        }
        #endregion
        private void AddToFileItemList()
        {
            _loggedFileItem = new LoggedFileItem();
            _loggedFileItem.IsFileSelected += LogFileItem_IsFileSelected;
            _loggedFileItem.Name = _logFile;
            // Setting IsSelected here already raises IsFileSelected, so CSVFileLoaded fires for
            // the new item before the list is checked for a matching name.
            _loggedFileItem.IsSelected = true;
            foreach( LoggedFileItem item in LogFileItems )
            {
                // Deselecting raises IsFileSelected with false, which the handler ignores.
                item.IsSelected = false;
            }
            // Names are compared exactly. A match is reselected instead of being added a second
            // time.
            var file = LogFileItems.FirstOrDefault( item => item.Name == _loggedFileItem.Name );
            if( file != null )
            {
                file.IsSelected=true;
            }
            else
            {
                LogFileItems.Add( _loggedFileItem );
            }
        }

        public override void Dispose()
        {
            base.Dispose();
        }

        private void LogFileItem_IsFileSelected( object sender, bool isSelected )
        {
            //View call back to populate selected file chart points
            if( isSelected )
            {
                CSVFileLoaded?.Invoke( sender as LoggedFileItem, isSelected );
                var loggedFile= sender as LoggedFileItem;
                if( loggedFile != null )
                {
                    // Writes the field directly, bypassing the LogFile setter so that no item is
                    // added again.
                    _logFile = loggedFile.Name;
                }
            }
        }
        private LoggedFileItem _loggedFileItem;
    }
    public class LoggedFileItem : Prism.Mvvm.BindableBase
    {
        public event EventHandler<bool> IsFileSelected;
        private bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                RaisePropertyChanged( "IsSelected" );
                // Raised on every assignment, even when the value is unchanged.
                IsFileSelected?.Invoke( this, value );

            }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                RaisePropertyChanged( "Name" );
            }
        }
    }
}
