/*
 * Drives a dialog that edits one I/O pair through a second PairViewModel built from the original,
 * so the fields the user changes live on that second object. Save runs Validate, copies six
 * settings back onto the original pair and requests the window close with true; Cancel requests
 * close with false and writes nothing back. Exceptions from either path are logged as fatal and
 * shown through the optional exception dialog.
 */
using DalneTec.Common;
using Prism.Commands;
using System;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels.IOManager
{
    public class EditPairViewModel : MessageViewModel
    {
        #region -- Private Fields --
        /// <summary>
        /// The pair passed in by the caller; only OnSave writes to it.
        /// </summary>
        private readonly PairViewModel _pair;
        private string _errorMessage;

        private DelegateCommand _saveCommand;
        private DelegateCommand _cancelCommand;
        #endregion

        #region -- Construction --
        public EditPairViewModel(PairViewModel pair)
        {
            _pair = pair;
            // Bindings target this separate instance, so edits reach _pair only when OnSave copies
            // them.
            Pair = new PairViewModel(pair);
        }
        #endregion

        #region -- Public Properties --
        public PairViewModel Pair { get; }

        public IDialogService ExceptionWindowDialog { get; set; }

        public string ErrorMessage
        {
            get => _errorMessage;
            set
            {
                _errorMessage = value;
                RaisePropertyChanged("ErrorMessage");
                RaisePropertyChanged("HasErrorMessage");
            }
        }

        public bool HasErrorMessage => !string.IsNullOrEmpty(_errorMessage);

        #endregion

        #region -- Commands --
        public ICommand SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(OnSave));

        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(OnCancel));
        #endregion

        #region -- Private Methods --
        private void OnSave()
        {
            try
            {
                if (Validate())
                {
                    // Only these six properties are copied back; any other change made on Pair
                    // stays behind.
                    _pair.UnitType = Pair.UnitType;
                    _pair.Units = Pair.Units;
                    _pair.DisplayMinimum = Pair.DisplayMinimum;
                    _pair.DisplayMaximum = Pair.DisplayMaximum;
                    _pair.DigitalInvert = Pair.DigitalInvert;
                    _pair.SelectedValueScale = Pair.SelectedValueScale;

                    OnCloseRequest(true);
                }
            }
            catch (Exception exception)
            {
                // When ExceptionWindowDialog is null the exception is only logged and no window
                // appears.
                ErrorLogService.Fatal(GetType(), $"Error closing edit pair window", exception);
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(exception);

                ExceptionWindowDialog?.ShowDialog(vm);
            }
        }

        private void OnCancel()
        {
            try
            {
                OnCloseRequest(false);
            }
            catch (Exception exception)
            {
                ErrorLogService.Fatal(GetType(), $"Error closing edit pair window", exception);
                ExceptionWindowViewModel vm = new ExceptionWindowViewModel(exception);

                ExceptionWindowDialog?.ShowDialog(vm);
            }
        }

        private bool Validate()
        {
            return true;
        }
        #endregion
    }
}
