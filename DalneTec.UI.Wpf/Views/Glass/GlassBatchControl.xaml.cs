/*
 * Shows a video pane and reports the video-pixel coordinates and the temperature under the mouse
 * cursor. Each mouse move scales the pane position to video pixels, clamps it, stores it and looks
 * up the temperature at its row-major offset. A 100 ms System.Timers.Timer is created in the
 * constructor but runs only while the pointer is over the pane, re-reading the temperature at the
 * last stored position so the value refreshes while the mouse is still. Dispose releases the timer
 * before the view model, and the handlers return early once the view model is null.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;
using Timer = System.Timers.Timer;
using DalneTec.UI.Wpf.ViewModels;
using DalneTec.UI.Wpf.ViewModels.Glass;

namespace DalneTec.UI.Wpf.Views.Glass
{
    /// <summary>
    /// Interaction logic for GlassBatchControl.xaml
    /// </summary>
    public partial class GlassBatchControl : UserControl, IDisposable
    {
        private GlassBatchControlViewModel _glassBatchControlVM;
        private bool _disposed;
        private Timer _CsrTempUpdateTimer;
        /// <summary>
        /// Last clamped video-pixel position from MouseMove, read again by the timer callback on
        /// the UI thread.
        /// </summary>
        private int _csrXCoordinate;
        private int _csrYCoordinate;
        private Cursor _prevCursor;

        /// <summary>
        /// The view model and DataContext are set before InitializeComponent, so they are already
        /// in place while the XAML loads.
        /// </summary>
        public GlassBatchControl(GlassBatchControlViewModel viewModel)
        {
            _glassBatchControlVM = viewModel;
            _glassBatchControlVM.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            DataContext = _glassBatchControlVM;
            base.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            InitializeComponent();
            StartCsrTempUpdateTimer();
        }

        public void Dispose()
        {
            if (_disposed == false)
            {
                _disposed = true;
                StopCsrTempUpdateTimer();
                if (_glassBatchControlVM != null)
                {
                    _glassBatchControlVM.Dispose();
                    _glassBatchControlVM = null;
                }
            }
        }

        private void ImageVideoPane_MouseEnter(object sender, MouseEventArgs e)
        {
            _prevCursor = Cursor;
            Cursor = Cursors.Cross;
            _CsrTempUpdateTimer?.Start();
        }
        private void ImageVideoPane_MouseMove(object sender, MouseEventArgs e)
        {
            if (_glassBatchControlVM == null)
            {
                return;
            }

            // Ratio of video size to pane size; for example, a 640x480 video in a 320x240 pane
            // gives 2.0 for both, so point (160,120) maps to pixel (320,240).
            double widthRatio = ((double)(_glassBatchControlVM.VideoWidth) / imageVideoPane.ActualWidth);
            double heightRatio = ((double)(_glassBatchControlVM.VideoHeight) / imageVideoPane.ActualHeight);
            System.Windows.Point point = Mouse.GetPosition(imageVideoPane);
            double x = (point.X * widthRatio);
            double y = (point.Y * heightRatio);
            // Convert.ToInt32 rounds to nearest with halves to even, so a point on the far edge
            // can reach VideoWidth; the clamp pulls it back, turning 640 into 639.
            int xInt = System.Convert.ToInt32(x);
            xInt = xInt < _glassBatchControlVM.VideoWidth ? xInt : (_glassBatchControlVM.VideoWidth - 1);

            int yInt = System.Convert.ToInt32(y);
            yInt = yInt < _glassBatchControlVM.VideoHeight ? yInt : (_glassBatchControlVM.VideoHeight - 1);

            tbxXCoordinate.Text = xInt.ToString();
            tbxYCoordinate.Text = yInt.ToString();
            _csrXCoordinate = xInt;
            _csrYCoordinate = yInt;
            // Pixels are addressed row by row, so the offset is y times the row width plus x; for
            // pixel (320,240) in a 640-wide video, that is 240*640+320 = 153920.
            tbxTemperature.Text = _glassBatchControlVM.GetTemperatureAt(yInt * _glassBatchControlVM.VideoWidth + xInt);
        }
        /// <summary>
        /// Copies the palette view model's state, range, selected palette, inversion and split
        /// values into a new PaletteSettings, filling all five isotherm entries with freshly
        /// constructed objects; returns null when either view model is missing.
        /// </summary>
        public Common.Settings.PaletteSettings GetPaletteSettingsVM()
        {
            if (_glassBatchControlVM == null)
            {
                return null;
            }

            if (_glassBatchControlVM.PaletteControlVM == null)
            {
                return null;
            }

            var paletteControlVM = _glassBatchControlVM.PaletteControlVM;
            return new Common.Settings.PaletteSettings(paletteControlVM.PaletteState, paletteControlVM.PaletteRangeMin, paletteControlVM.PaletteRangeMax,
                paletteControlVM.SelectedPalette, paletteControlVM.IsPaletteInverted, paletteControlVM.PaletteSplitTop,
                paletteControlVM.PaletteSplitMid, new Common.Settings.IsothermColorSettings(), new Common.Settings.IsothermColorSettings(),
                new Common.Settings.IsothermColorSettings(), new Common.Settings.IsothermColorSettings(), new Common.Settings.IsothermColorSettings());
        }

        private void ImageVideoPane_MouseLeave(object sender, MouseEventArgs e)
        {
            Cursor = _prevCursor;
            tbxXCoordinate.Text = tbxYCoordinate.Text = tbxTemperature.Text = System.String.Empty;
            _CsrTempUpdateTimer?.Stop();
        }

        private void CsrTempUpdateTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            if (_glassBatchControlVM == null)
            {
                return;
            }

            // Elapsed runs on a thread-pool thread, so the text box update is marshalled to the UI
            // thread; the null check is repeated inside because Dispose can run between the outer
            // check and the invoked action.
            Dispatcher.Invoke(new Action(() =>
            {
                if (_glassBatchControlVM == null)
                {
                    return;
                }
                int offset = (_csrYCoordinate * _glassBatchControlVM.VideoWidth) + _csrXCoordinate;
                if (offset > 0)
                {
                    tbxTemperature.Text = _glassBatchControlVM.GetTemperatureAt(offset);
                }
            }
            ));
        }
        private void StartCsrTempUpdateTimer()
        {
            if (_CsrTempUpdateTimer == null)
            {
                _CsrTempUpdateTimer = new Timer(100.0);
                _CsrTempUpdateTimer.Elapsed += CsrTempUpdateTimer_Elapsed;
            }
        }
        /// <summary>
        /// Stops, unhooks and disposes the timer, then nulls the field so the ?. calls in the enter
        /// and leave handlers do nothing afterwards.
        /// </summary>
        private void StopCsrTempUpdateTimer()
        {
            if (_CsrTempUpdateTimer != null)
            {
                _CsrTempUpdateTimer.Stop();
                _CsrTempUpdateTimer.Elapsed -= CsrTempUpdateTimer_Elapsed;
                _CsrTempUpdateTimer.Dispose();
                _CsrTempUpdateTimer = null;
            }
        }
    }
}
