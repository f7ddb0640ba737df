/*
 * Shows the progress of a long operation in a window and lets the user cancel it. The view model
 * sets itself as the ProgressReporter's listener, so reported log lines are appended to OutputLog
 * and reported progress goes to Progress. Completion comes either from progress reaching 100 or
 * from cancelling. When the window was opened with closeOnComplete, completion asks it to close
 * through the CloseWindow event.
 */
using System;
using System.Threading;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;
using DalneTec.Common;
using DalneTec.UI.Wpf.Resources;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class ProgressReportingWindowViewModel : BindableBase, IProgressListener
    {
        private bool _closeOnComplete;
        private ProgressReporter _progressReporter;
        private CancellationTokenSource _cts;
        public event EventHandler<EventArgs> CloseWindow;

        public ProgressReportingWindowViewModel(ProgressReporter progressReporter, CancellationTokenSource cts, bool showLog, bool closeOnComplete)
        {
            _cts = cts;            
            _progressReporter = progressReporter;
            _progressReporter.ProgressListener = this;
            _closeOnComplete = closeOnComplete;
            ShowLog = showLog;
            // Cancelling is offered only when a token source was supplied, and OnCancel also
            // handles a null one.
            CanCancel = _cts != null;

            CancelCommand = new DelegateCommand(OnCancel);
        }

        public ICommand CancelCommand { get; private set; }

        private string _windowTitle;
        public string WindowTitle
        {
            get => _windowTitle;
            set
            {
                _windowTitle = value;
                RaisePropertyChanged(nameof(WindowTitle));
            }
        }
        private string _progressTitle;
        public string ProgressTitle
        {
            get => _progressTitle;
            set
            {
                _progressTitle = value;
                RaisePropertyChanged(nameof(ProgressTitle));
            }
        }

        private bool _isIndeterminate;
        public bool IsIndeterminate
        {
            get => _isIndeterminate;
            set
            {
                _isIndeterminate = value;
                RaisePropertyChanged(nameof(IsIndeterminate));
            }
        }

        private double _progress;
        public double Progress
        {
            get => _progress;
            set
            {
                _progress = value;
                // Only an exact value of 100 counts as done; for example, 99.9 leaves IsComplete
                // untouched, and a later lower value does not reset it.
                if (_progress == 100) { IsComplete = true; }
                RaisePropertyChanged(nameof(Progress));
            }
        }

        private bool _canCancel;
        public bool CanCancel
        {
            get => _canCancel;
            set
            {
                _canCancel = value;
                RaisePropertyChanged(nameof(CanCancel));
            }
        }

        private bool _isComplete;
        public bool IsComplete
        {
            get => _isComplete;
            set
            {
                _isComplete = value;
                // This runs on every assignment, whatever the value, and before the IsComplete
                // notification, so CloseWindow can fire before bindings see the new value.
                OnComplete();
                RaisePropertyChanged(nameof(IsComplete));
            }
        }

        private bool _showLog;
        public bool ShowLog
        {
            get => _showLog;
            set
            {
                _showLog = value;
                RaisePropertyChanged(nameof(ShowLog));
            }
        }


        private string _outputLog = "";
        public string OutputLog
        {
            get => _outputLog;
            set
            {
                _outputLog = value;
                RaisePropertyChanged(nameof(OutputLog));
            }
        }

        #region IProgressListener
        public void LogUpdated(string loggedLine)
        {
            // Each line gets a newline in front of it, so the log starts with one: after a first
            // line "a" it reads "\na".
            OutputLog = OutputLog + "\n" + loggedLine;
        }

        public void ProgressUpdated(double progress)
        {
            Progress = progress;
        }

#endregion

        #region implementation

        private void OnComplete()
        {
            if (_closeOnComplete)
            {
                CloseWindow?.Invoke(this, new EventArgs());
            }
        }

        private void OnCancel()
        {
            // Cancellation is only requested, not awaited, and the window is marked complete, and
            // may close, straight away.
            _cts?.Cancel();
            LogUpdated(StringResources.ProgressReporting_Cancelled);
            IsComplete = true;
        }

        #endregion

    }
}
