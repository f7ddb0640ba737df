/*
 * Holds the tap state shown by a slag progress bar: whether a tap is running, its run time, the
 * total tap time, and the auto-end and live flags. Each of these raises PropertyChanged so that
 * bound controls refresh. UpdateResults carries the slag results into this view model but copies
 * only the in-progress flag and the run time, so the other three properties change only when a
 * caller sets them directly.
 */
using DalneTec.Common;
using DalneTec.Processors.Applications.SlagDetection;

namespace DalneTec.UI.Wpf.ViewModels.SlagDetection
{
    public class SlagProgressBarControlViewModel : MessageViewModel, Views.SlagDetection.ISlagResultsViewModel
    {

        private string _viewID;
        private bool _isTapInProgress;
        private bool _isAutoEndTap;
        private bool _isLive;
        private int _tapRunTime;
        private int _totalTapTime;


        public SlagProgressBarControlViewModel(string viewId)
        {
            _viewID = viewId;
        }

        public bool IsTapInProgress
        {
            get => _isTapInProgress;
            // Each setter raises PropertyChanged on every assignment, even when the value is
            // unchanged, so bindings are notified every time UpdateResults runs.
            set
            {
                _isTapInProgress = value;
                RaisePropertyChanged(nameof(IsTapInProgress));
                
            }
        }

        public bool IsAutoEndTap
        {
            get => _isAutoEndTap;
            set
            {
                _isAutoEndTap = value;
                RaisePropertyChanged(nameof(IsAutoEndTap));

            }
        }

        public bool IsLive
        {
            get => _isLive;
            set
            {
                _isLive = value;
                RaisePropertyChanged(nameof(IsLive));

            }
        }

        public int TapRunTime
        {
            get => _tapRunTime;
            set
            {
                _tapRunTime = value;
                RaisePropertyChanged(nameof(TapRunTime));

            }
        }

        public int TotalTapTime
        {
            get => _totalTapTime;
            set
            {
                _totalTapTime = value;
                RaisePropertyChanged(nameof(TotalTapTime));

            }
        }

        /// <summary>
        /// Called with each new SlagResults. TotalTapTime, IsAutoEndTap and IsLive are left as they
        /// are.
        /// </summary>
        public void UpdateResults(SlagResults results)
        {
            IsTapInProgress = results.IsTapInProgress;
            TapRunTime = results.TapRunTime;
        }

    }
}
