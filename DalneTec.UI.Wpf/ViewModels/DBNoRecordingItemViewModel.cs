using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
    /// <summary>
    /// The ViewModel for the placeholder item in the database repository
    /// </summary>
    public class DBNoRecordingItemViewModel : BindableBase, IDBRecordingItemViewModel
    {
        #region Fields

        /// <summary>
        /// This item stands in a list of recordings, showing either a loading message or an empty
        /// message.
        /// </summary>
        private bool _isLoading;
        private string _displayMessage;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="DBNoRecordingItemViewModel"/> class
        /// </summary>
        /// <param name="isLoading">A value indicating if recordings are loading</param>
        /// <param name="displayMessage">The display message</param>
        public DBNoRecordingItemViewModel(bool isLoading, string displayMessage)
        {
            // Fields are set directly, so no change notice is raised during construction.
            _isLoading = isLoading;
            _displayMessage = displayMessage;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating if recordings are loading
        /// </summary>
        public bool IsLoading
        {
            get => _isLoading;
            set
            {
                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }
        /// <summary>
        /// Gets or sets the display message
        /// </summary>
        public string DisplayMessage
        {
            get => _displayMessage;
            set
            {
                _displayMessage = value;
                RaisePropertyChanged(nameof(DisplayMessage));
            }
        }
        #endregion
    }
}
