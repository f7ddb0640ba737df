/*
 * Hosts slag video playback. The constructor creates a SlagVideoPlaybackControlViewModel from the
 * configuration and the display and trend view models, binds it as DataContext, gives it dialog
 * services for its windows, and subscribes to its palette-changed and update-marker notifications.
 * UpdateMarker redraws one gauge marker per frame up to the current frame. Holding the next or
 * previous button steps frames repeatedly through two one-shot timers whose handlers marshal each
 * step onto the UI thread. Dispose stops and releases the timers, then unsubscribes and disposes
 * the view model, after which the members that check for null do nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DalneTec.UI.Wpf.ViewModels.SlagDetection;
using Telerik.Windows.Controls.Gauge;
using DalneTec.Common.Settings;
using Telerik.Windows.Controls;
using DalneTec.UI.Wpf.Dialogs;
using DalneTec.UI.Wpf.ViewModels;
using SciChart.Charting.Visuals;
using System.Timers;

namespace DalneTec.UI.Wpf.Views.SlagDetection
{
    /// <summary>
    /// Interaction logic for SlagVideoPlaybackControl.xaml
    /// </summary>
    public partial class SlagVideoPlaybackControl : UserControl, IConfigurableView, IDisposable
    {
        public ViewConfiguration ViewConfiguration { get; set; }
        #region private variable

        /// <summary>
        /// view model is backbone of the view
        /// </summary>
        private SlagVideoPlaybackControlViewModel _viewModel;
        /// <summary>
        /// Interval starts at 200 ms, the delay before holding a button begins repeating; after
        /// that the handlers switch it to 1000 / 30, which is 33 ms with integer division.
        /// </summary>
        private Timer _nextFrameButtonPressTimer = new Timer(200);
        private Timer _prevFrameButtonPressTimer = new Timer(200);
        /// <summary>
        /// Set on the first Dispose call so later calls return at once.
        /// </summary>
        private bool _disposed;
        /// <summary>
        /// True while the left mouse button is held on the next button; read by the timer handler
        /// on a pool thread to decide whether to schedule another step.
        /// </summary>
        private bool _nextButtonPressed;
        private bool _prevButtonPressed;


        #endregion

        #region  constructor

        /// <summary>
        /// Defines the <see cref="SlagVideoPlaybackControl" />
        /// </summary>
        public SlagVideoPlaybackControl(ViewConfiguration viewConfig, SlagDisplayControlViewModel displayControlVM, SlagTrendControlViewModel trendControlVM)
        {
            InitializeComponent();
            ViewConfiguration = viewConfig;

            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);

            // create view model and attach it to DataContext
            _viewModel = new SlagVideoPlaybackControlViewModel(viewConfig,displayControlVM, trendControlVM);
            this.DataContext = _viewModel;

            // Palette changes reach RefreshPalette on the view model through OnRefreshDisplay.
            _viewModel.PaletteViewModel.PaletteChanged += PaletteViewModel_PaletteChanged;

            // setup dialog service for roi setting and exception window
            _viewModel.RoiVM.RoiSettingsDialog = new DialogService<RoiSettingsWindow>();
            _viewModel.RoiVM.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            _viewModel.PaletteViewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            _viewModel.DBRecordingWindowDialog = new DialogService<DBRecordingsListWindow>();
            _viewModel.ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            _viewModel.PlaybackSettingsDialog = new DialogService<SlagPlaybackSettingsWindow>();
            _viewModel.SettingsDialog = new DialogService<SlagSettingsWindowView>();
            _viewModel.ProgressWindowDialog = new DialogService<ProgressReportingWindow>();

            // create update marker service
            _viewModel.UpdateMarkerRequest += UpdateMarker;

            _viewModel.SetDisplaySettings();

            // hack to prevent the timer keeps running too fast when mouse is pressed permanently
            _nextFrameButtonPressTimer.AutoReset = false;
            // With AutoReset false each Start yields one Elapsed; the handler restarts the timer
            // only after its frame step returns from the dispatcher, so steps cannot pile up while
            // the UI thread is busy.
            _prevFrameButtonPressTimer.AutoReset = false;
            _nextFrameButtonPressTimer.Elapsed += NextFrameButtonPressTimer_Elapsed;
            _prevFrameButtonPressTimer.Elapsed += PrevFrameButtonPressTimer_Elapsed;
            // Registered with handledEventsToo true because Button marks MouseLeftButtonDown as
            // handled for its own click handling, so an ordinary handler would not be called.
            PlaybackNextButton.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(PlaybackNextButton_MouseLeftButtonDown), true);
            PlaybackNextButton.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(PlaybackNextButton_MouseLeftButtonUp), true);
            PlaybackPreviousButton.AddHandler(Button.MouseLeftButtonDownEvent, new MouseButtonEventHandler(PlaybackPreviousButton_MouseLeftButtonDown), true);
            PlaybackPreviousButton.AddHandler(Button.MouseLeftButtonUpEvent, new MouseButtonEventHandler(PlaybackPreviousButton_MouseLeftButtonUp), true);
        }



        #endregion

        #region event handlers

        private void PaletteViewModel_PaletteChanged(object sender, EventArgs e)
        {
            OnRefreshDisplay();
        }


        #endregion


        #region private method

        private void OnRefreshDisplay()
        {
            _viewModel?.RefreshPalette();
        }


        /// <summary>
        /// Rebuilds the frame markers: every indicator after the first is removed, then one marker
        /// per frame from 1 to CurrentFrameIndex is added at that value. With CurrentFrameIndex 3
        /// the scale ends up with its first indicator plus markers at 1, 2 and 3; with 0 only the
        /// first indicator remains. Nothing changes while no playback file is loaded.
        /// </summary>
        private void UpdateMarker()
        {
            if (_viewModel.IsPlaybackFileLoaded)
            {
                horizontalLinearScale1.Indicators.RemoveRange(1, horizontalLinearScale1.Indicators.Count - 1);
                for (int i = 1; i <= _viewModel.CurrentFrameIndex; i++)
                {

                    Marker frameindication = new Marker();

                    //set marker properties
                    ScaleObject.SetRelativeHeight(frameindication, new GaugeMeasure(2, System.Windows.GridUnitType.Pixel));
                    ScaleObject.SetRelativeWidth(frameindication, new GaugeMeasure(5, System.Windows.GridUnitType.Pixel)); ;
                    frameindication.Value = i;
                    ScaleObject.SetLocation(frameindication, ScaleObjectLocation.OverCenter);
                    LinearScale.SetRotateForVertical(frameindication, false);
                    // FindResource throws if CustomFileEndMarker cannot be found on the resource
                    // lookup path.
                    frameindication.Style = FindResource("CustomFileEndMarker") as Style;
                    frameindication.Margin = new Thickness(0, -1, 0, 0);
                    var group = new TransformGroup();
                    // Turned by 90 degrees as a layout transform, so the rotated size takes part
                    // in layout.
                    group.Children.Add(new RotateTransform(90));
                    frameindication.LayoutTransform = group;
                    horizontalLinearScale1.Indicators.Add(frameindication);

                }
            }
        }

        #endregion


        #region  public method

        /// <summary>
        /// Timers are torn down before the view model is released because their Elapsed handlers
        /// call into it; the view model's events are unsubscribed so it no longer holds references
        /// back to this control.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                if (_viewModel != null)
                {

                    StopTimers();

                    _viewModel.UpdateMarkerRequest -= UpdateMarker;
                    _viewModel.PaletteViewModel.PaletteChanged -= PaletteViewModel_PaletteChanged;
                    _viewModel.Dispose();
                    _viewModel = null;
                }
            }
        }

        /// <summary>
        /// Starts the hold timer; a press released within 200 ms stops it before it fires, so no
        /// repeated step occurs.
        /// </summary>
        private void PlaybackNextButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _nextFrameButtonPressTimer.Start();
            _nextFrameButtonPressTimer.Interval = 200;
            _nextButtonPressed = true;
        }

        /// <summary>
        /// Stops any pending repeat and clears the flag so a handler already running does not
        /// restart the timer.
        /// </summary>
        private void PlaybackNextButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _nextFrameButtonPressTimer.Stop();
            _nextButtonPressed = false;
        }

        private void PlaybackPreviousButton_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _prevFrameButtonPressTimer.Start();
            _prevFrameButtonPressTimer.Interval = 200;
            _prevButtonPressed = true;
        }

        private void PlaybackPreviousButton_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _prevFrameButtonPressTimer.Stop();
            _prevButtonPressed = false;
        }

        /// <summary>
        /// Runs on a thread-pool thread; Invoke performs the step on the UI thread and waits for
        /// it. If the button is still held, the timer restarts at 33 ms, so holding gives the first
        /// step after 200 ms and then about 30 steps per second.
        /// </summary>
        private void NextFrameButtonPressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                _viewModel.PlaybackNext();
            });
            if (_nextButtonPressed == true)
            {
                _nextFrameButtonPressTimer.Start();
                _nextFrameButtonPressTimer.Interval = 1000 / 30;
            }
        }

        /// <summary>
        /// Same scheme as the next-frame handler, stepping backwards.
        /// </summary>
        private void PrevFrameButtonPressTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            Dispatcher.Invoke(() =>
            {
                _viewModel.PlaybackPrevious();
            });
            if (_prevButtonPressed == true)
            {
                _prevFrameButtonPressTimer.Start();
                _prevFrameButtonPressTimer.Interval = 1000 / 30;
            }
        }


        /// <summary>
        /// Each timer is stopped, detached and disposed, then set to null, so a second call does
        /// nothing.
        /// </summary>
        private void StopTimers()
        {
            if (_nextFrameButtonPressTimer != null)
            {
                _nextFrameButtonPressTimer.Stop();
                _nextFrameButtonPressTimer.Elapsed -= NextFrameButtonPressTimer_Elapsed;
                _nextFrameButtonPressTimer.Dispose();
                _nextFrameButtonPressTimer = null;
            }

            if (_prevFrameButtonPressTimer != null)
            {
                _prevFrameButtonPressTimer.Stop();
                _prevFrameButtonPressTimer.Elapsed -= PrevFrameButtonPressTimer_Elapsed;
                _prevFrameButtonPressTimer.Dispose();
                _prevFrameButtonPressTimer = null;
            }
        }



        /// <summary>
        /// Forwards to the view model; after Dispose it does nothing.
        /// </summary>
        public void UpdateControlSetting()
        {
            if (_viewModel != null)
            {
                _viewModel.UpdateControlSetting();
            }
        }



        #endregion

    }
}
