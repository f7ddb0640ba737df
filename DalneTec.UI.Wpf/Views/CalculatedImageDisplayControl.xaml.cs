/*
 * Shows a calculated image for one device view and reports the temperature under the mouse cursor.
 * The constructor builds a CalculatedImageViewModel from the view configuration's device name and
 * view id, makes it the DataContext, and creates a 100 ms timer without starting it. Mouse
 * movement records the clamped pixel position and pushes the coordinates and temperature to the
 * view model. While the mouse is over the pane, the timer re-reads the temperature at the last
 * position, so the readout refreshes even when the mouse is still. Dispose releases the timer and
 * the view model once.
 */
using System;
using System.Net.WebSockets;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.Common.Settings;
using DalneTec.UI.Wpf.ViewModels;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;

namespace DalneTec.UI.Wpf.Views;

/// <summary>
/// Interaction logic for CalculatedImageDisplayControl.xaml
/// </summary>
public partial class CalculatedImageDisplayControl : UserControl, IConfigurableView, IDisposable
{
    #region Class Data Members

    /// <summary>
    /// Nullable because Dispose releases and clears it; the timer callback checks for null.
    /// </summary>
    private CalculatedImageViewModel? _calculatedImageVM;
    private bool _disposed;
    /// <summary>
    /// Saved on mouse enter and restored on mouse leave.
    /// </summary>
    private Cursor? _prevCursor;
    private System.Timers.Timer? _csrTempUpdateTimer;
    /// <summary>
    /// Last clamped pixel position from MouseMove, read again by each timer tick on the UI thread.
    /// </summary>
    private int _csrXCoordinate;
    private int _csrYCoordinate;
    private readonly Prism.Events.IEventAggregator _eventAggregator;
    #endregion

    #region Constructor
    public CalculatedImageDisplayControl(ViewConfiguration viewConfiguration)
    {
        this.ViewConfiguration = viewConfiguration;
        _calculatedImageVM = new CalculatedImageViewModel(viewConfiguration.DeviceName, viewConfiguration.ViewId);

        InitializeCalculatedImageControl();
    }
    #endregion

    #region Properties
    /// <summary>
    /// Selected View's ViewConfiguration
    /// </summary>
    public ViewConfiguration ViewConfiguration { get; set; }

    #endregion

    #region Member Methods
    private void InitializeCalculatedImageControl()
    {
        InitializeComponent();
        DataContext = _calculatedImageVM;
        // The timer is only created here; mouse enter starts it and mouse leave stops it.
        StartCsrTempUpdateTimer();
    }

    #region Event Handlers
    private void ImageVideoPane_MouseEnter(object sender, MouseEventArgs e)
    {
        _prevCursor = Cursor;
        Cursor = Cursors.Cross;
        // Assumes the timer created during construction still exists, which holds until Dispose.
        _csrTempUpdateTimer!.Start();
    }

    private void ImageVideoPane_MouseMove(object sender, MouseEventArgs e)
    {
        try
        {
            // Pane coordinates are floored to whole pixels and clamped to the last column or row,
            // e.g. width 640 and X 640.0 give x = 639.
            System.Windows.Point position = Mouse.GetPosition(imageVideoPane);
            double x = Math.Floor(position.X);
            double y = Math.Floor(position.Y);
            if (x >=  imageVideoPane.ActualWidth)
            {
                x = imageVideoPane.ActualWidth -1;
            }
            if (y >= imageVideoPane.ActualHeight) {
                y = imageVideoPane.ActualHeight -1;
            }
            _csrXCoordinate = (int)x;
            _csrYCoordinate = (int)y;
            // Row-major index: x 5, y 2 and VideoWidth 640 give 2 * 640 + 5 = 1285.
            int pixelIndex = (int)(y * _calculatedImageVM!.VideoWidth + x);
            // Only positive indices are looked up, so index 0 at the top-left gets no reading.
            if (pixelIndex > 0)
            {
                string temperature = _calculatedImageVM.GetTemperature(pixelIndex);
                _calculatedImageVM.UpdateCursorStatus(x.ToString(), y.ToString(), temperature);
            }
        }
        catch (Exception)
        {

        }
    }

    private void ImageVideoPane_MouseLeave(object sender, MouseEventArgs e)
    {
        Cursor = _prevCursor;
        _calculatedImageVM!.ClearCursorStatus();
        _csrTempUpdateTimer!.Stop();
    }

    private void StartCsrTempUpdateTimer()
    {
        if (_csrTempUpdateTimer == null)
        {
            // Elapsed fires on a thread-pool thread every 100 ms, about ten refreshes a second.
            _csrTempUpdateTimer = new System.Timers.Timer(100);

            _csrTempUpdateTimer.Elapsed += CsrTempUpdateTimer_Elapsed;
        }
    }

    private void StopCsrTempUpdateTimer()
    {
        if (_csrTempUpdateTimer != null)
        {
            _csrTempUpdateTimer.Stop();
            _csrTempUpdateTimer.Elapsed -= CsrTempUpdateTimer_Elapsed;
            _csrTempUpdateTimer.Dispose();
            _csrTempUpdateTimer = null;
        }
    }

    private void CsrTempUpdateTimer_Elapsed(object? sender, System.Timers.ElapsedEventArgs e)
    {
        // Invoke runs the update on the UI thread and blocks the timer thread until it finishes.
        Dispatcher.Invoke(() =>
        {
            // Dispose may have cleared the view model between the tick and this callback.
            if (_calculatedImageVM == null)
            {
                return;
            }
            int pixelIndex = _csrYCoordinate * _calculatedImageVM!.VideoWidth + _csrXCoordinate;
            if (pixelIndex > 0)
            {
                _calculatedImageVM.UpdateCursorStatus(_csrXCoordinate.ToString(), _csrYCoordinate.ToString(), _calculatedImageVM.GetTemperature(pixelIndex));
            }
        });
    }
    #endregion Event Handlers
    #endregion
    #region IDisposable Members
    public void Dispose()
    {
        // The flag makes repeated Dispose calls do nothing.
        if (_disposed == false)
        {
            _disposed = true;
            // The timer is stopped and released before the view model is disposed, so no new ticks
            // start against it.
            StopCsrTempUpdateTimer();

            if (_calculatedImageVM != null)
            {
                _calculatedImageVM.Dispose();
                _calculatedImageVM = null;
            }
        }
    }
    #region IConfigurableView Members

    public void UpdateControlSetting()
    {
    }

    #endregion
    #endregion
}
