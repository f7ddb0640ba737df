/*
 * Holds one displayed batch percentage with its warning and alarm state and turns these into a
 * border brush and a text brush for binding. UpdateCell loads a result item, and each setter
 * recomputes the brushes and raises change notifications.
 */
using System.Windows.Media;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels.Glass
{
    public class BatchTableCell : BindableBase
    {
        private static Brush NotAlarmedBorderBrush = Brushes.Green;
        private static Brush WarnBrush = Brushes.DarkOrange;
        private static Brush AlarmBrush = Brushes.Red;
        private static Brush BlackBrush = Brushes.Black;
        private static Brush WhiteBrush = Brushes.White;

        /// <summary>
        /// Black only until an alarm or warning flag is first set; from then on SetAlarmStatus
        /// keeps it red, dark orange or green. TextBrush stays null until the first update.
        /// </summary>
        public Brush BorderBrush { get; private set; } = BlackBrush;
        public Brush TextBrush { get; private set; }

        private bool _isBatchWarning;
        private bool _isBatchAlarm;
        private int _batchPercent;
        
        public int BatchPercent
        {
            get { return _batchPercent; }
            set
            {
                _batchPercent = value;
                SetTextColor();

                RaisePropertyChanged();
            }
        }

        internal bool IsBatchWarning
        {
            get { return _isBatchWarning; }
            set
            {
                _isBatchWarning = value;

                SetAlarmStatus();
            }
        }

        internal bool IsBatchAlarm
        {
            get { return _isBatchAlarm; }
            set
            {
                _isBatchAlarm = value;

                SetAlarmStatus();
            }
        }

        public BatchTableCell() { }

        internal void UpdateCell(DalneTec.Processors.Applications.Glass.BatchResultsItem resultsItem)
        {
            // Math.Round uses banker's rounding here, so without a warning or alarm, 60.5 becomes
            // 60 and keeps black text, while 60.6 becomes 61 and turns white.
            BatchPercent = (int)System.Math.Round(resultsItem.BatchPc);
            IsBatchAlarm = resultsItem.BatchAlarm; ;
            IsBatchWarning = resultsItem.BatchWarning; ;
        }

        /// <summary>
        /// Alarm outranks warning; the text colour is recomputed too, because it follows the same
        /// flags.
        /// </summary>
        private void SetAlarmStatus()
        {
            if (_isBatchAlarm)
            {
                BorderBrush = AlarmBrush;
            }
            else if (_isBatchWarning)
            {
                BorderBrush = WarnBrush;
            }
            else
            {
                BorderBrush = NotAlarmedBorderBrush;
            }

            SetTextColor();

            RaisePropertyChanged(nameof(BorderBrush));
        }

        /// <summary>
        /// Alarm and warning colours come first; otherwise values above 60 get white text, and 60
        /// or less gets black.
        /// </summary>
        private void SetTextColor()
        {
            if (_isBatchAlarm)
            {
                TextBrush = AlarmBrush;
            }
            else if (_isBatchWarning)
            {
                TextBrush = WarnBrush;
            }
            else if (_batchPercent > 60)
            {
                TextBrush = WhiteBrush;
            }
            else
            {
                TextBrush = BlackBrush;
            }

            RaisePropertyChanged(nameof(TextBrush));
        }
    }
}
