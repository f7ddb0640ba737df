/*
 * Runs one calibration step for a System5 device. The constructor builds a
 * CalibrationWindowViewModel from the device and calibration type and passes it the requested
 * action. The handlers then switch between two stages of the layout. For a Bb calibration, typing
 * a reference temperature is checked against the M values, and Next is enabled only on a match.
 * Get Image fetches a JPEG through the view model off the UI thread and shows it rotated. The
 * image data stays in _stream until the next load or Dispose.
 */
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using DalneTec.Devices.System5.Api;
using DalneTec.Devices.System5.UI.ViewModels;
using DalneTec.UI.Wpf.Converters;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.Views;
using DalneTec.Devices.System5.UI.Resources;
using DalneTec.Common.Enumerations;


namespace DalneTec.Devices.System5.UI.Views
{
    /// <summary>
    /// Interaction logic for CalibrationWindow.xaml
    /// </summary>
    ///
    // Caller should dispose the object by calling Dispose method when window is closed.
    public partial class CalibrationWindow : UserControl, IDisposable
    {
        /// <summary>
        /// Background for panels whose M value is out of range, built once in the constructor.
        /// </summary>
        readonly Brush _grayBrush;
        private bool _disposed;
        /// <summary>
        /// Holds the stream behind the displayed bitmap; it is replaced on each load and released
        /// in Dispose.
        /// </summary>
        private MemoryStream _stream;

        #region Properties

        /// <summary>
        /// Gets the view model.
        /// </summary>
        /// <value>
        /// The view model.
        /// </value>
        internal CalibrationWindowViewModel ViewModel
        {
            get { return DataContext as CalibrationWindowViewModel; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="CalibrationWindow" /> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="calibrationAction">The calibration action.</param>
        /// <param name="calibrationType">Type of the calibration.</param>
        public CalibrationWindow(Api.System5 device, System5CalibrationActions calibrationAction, CalibrationEnum calibrationType)
        {
            // DataContext is assigned first because the ViewModel property reads it and would
            // return null for the calls that follow.
            DataContext = new CalibrationWindowViewModel
            {
                Device = device,
                CalibrationType = calibrationType
            };

            ViewModel.ProcessCalibrationAction(calibrationAction);

            ViewModel.ExceptionWindowDialog = new DalneTec.UI.Wpf.DialogService<ExceptionWindow>();

            InitializeComponent();
            var brushConverter = new BrushConverter();
            _grayBrush = (Brush)brushConverter.ConvertFromString("#333333");

            Language =
                System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs on each key release in the reference temperature box and decides whether Next is
        /// enabled.
        /// </summary>
        private void txtRefTemperature_KeyUp(object sender, KeyEventArgs e)
        {
            if (ViewModel.CalibrationType == CalibrationEnum.Bb)
            {
                // Half-width of the match window: 5, or 8 when the view model's Units is "F".
                var rangeValue = 5;

                if (ViewModel.Units == "F")
                {
                    rangeValue = 8;
                }

                // Panels are checked in index order. The first M value in range turns its panel
                // orange, clears the status and returns, so later panels keep their earlier
                // background. Each miss before it grays its panel, sets the error status and
                // disables Next. Example with a half-width of 5: reference 100 against M 104 gives
                // 99..109, a match; against M 106 it gives 101..111, a miss. The reference is cast
                // to int, so 100.9 compares as 100.
                for (var i = 0; i < ViewModel.CalibrationMValuesCollection.Count; i++)
                {
                    var mValue = Convert.ToInt32(ViewModel.CalibrationMValuesCollection[i]);

                    // Is M value produce within 5 degree Celcius of the reference input temperature
                    if ((int)ViewModel.ReferenceTemperature >= (mValue - rangeValue) &&
                        (int)ViewModel.ReferenceTemperature <= (mValue + rangeValue))
                    {
                        var stackPanel = GetStackPanel(i);

                        // Change the background colour to orange
                        stackPanel.Background = Brushes.Orange;
                        ViewModel.CalibrationStatus = string.Empty;
                        btnNext.IsEnabled = true;
                        return;
                    }
                    else
                    {
                        var stackPanel = GetStackPanel(i);

                        // Change the background colour to gray
                        stackPanel.Background = _grayBrush;
                        ViewModel.CalibrationStatus = System5Resources.CalibrationErrorString1 + "\n"+ System5Resources.CalibrationErrorString2;
                        btnNext.IsEnabled = false;
                    }
                }
            }
            else
            {
                btnNext.IsEnabled = true;
            }
        }

        private void btnNext_Click(object sender, RoutedEventArgs e)
        {
            ManageVisibility(false);
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            ManageVisibility(true);
            var brushConverter = new BrushConverter();
            // Restores the #FFD3D3D3 foreground that Apply replaces with gray.
            lblCorrectionFactor.Foreground = lblD1CorrectionFactorValue.Foreground = lblD2CorrectionFactorValue.Foreground = (Brush)brushConverter.ConvertFromString("#FFD3D3D3");
        }

        private void btnApply_Click(object sender, RoutedEventArgs e)
        {
            lblCorrectionFactor.Foreground = lblD1CorrectionFactorValue.Foreground = lblD2CorrectionFactorValue.Foreground = Brushes.Gray;
        }

        private void btnExit_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);

            window.Close();
        }

        /// <summary>
        /// Back passes true, which enables the reference box and uses the first stage's layout;
        /// Next passes false. visibility and reverseVisibility are the converter's outputs for the
        /// same state without and with IsReversed, so the Next button and the correction-factor
        /// group always receive the two separate results.
        /// </summary>
        private void ManageVisibility(bool state)
        {
            var converter = new BoolToVisibilityConverter();
            var visibility = (Visibility)converter.Convert(state, null, null, null);
            converter.IsReversed = true;
            var reverseVisibility = (Visibility)converter.Convert(state, null, null, null);

            txtRefTemperature.IsEnabled = state;
            lblCorrectionFactor.Visibility = lblD1CorrectionFactorValue.Visibility = btnBack.Visibility = btnApply.Visibility = reverseVisibility;
            btnNext.Visibility = visibility;
            // The second detector's label changes only on multi-detector devices; otherwise it
            // keeps its visibility.
            if (ViewModel.IsMultiDetectorDevice)
            {
                lblD2CorrectionFactorValue.Visibility = reverseVisibility;
            }
        }

        private void btnGetImage_Click(object sender, RoutedEventArgs e)
        {
            var t = new Thread(LoadImage);
            t.Start(ViewModel);
        }

        /// <summary>
        /// This runs on the worker thread started by btnGetImage_Click. Decoding and the assignment
        /// to System5Image are marshalled to the UI thread through the Dispatcher. IsImageLoading
        /// is cleared after that dispatch, or at once when the request returns null.
        /// </summary>
        private async void LoadImage(object state)
        {
            var viewModel = state as CalibrationWindowViewModel;

            viewModel.IsImageLoading = true;
            var imageStream = await viewModel.RequestJPEGAsync();

            if (imageStream != null)
            {
                await Dispatcher.BeginInvoke(DispatcherPriority.Normal, new DispatcherOperationCallback(param =>
                {
                    try
                    {
                        // The previous stream is disposed first, so only one image stream is held
                        // at a time.
                        _stream?.Dispose();
                        _stream = new MemoryStream();
                        var bitMap = new BitmapImage();
                        // The returned stream is rewound, copied and disposed. The copy is rewound
                        // so the bitmap reads it from the start.
                        imageStream.Seek(0, SeekOrigin.Begin);
                        imageStream.CopyTo(_stream);
                        imageStream.Dispose();
                        _stream.Seek(0, SeekOrigin.Begin);
                        bitMap.BeginInit();
                        bitMap.StreamSource = _stream;
                        bitMap.Rotation = Rotation.Rotate180;
                        bitMap.EndInit();
                        bitMap.Freeze();
                        System5Image.Source = bitMap;
                    }
                    catch (Exception)
                    {
                        // A failure while copying or decoding shows an alert instead of
                        // propagating.
                        DalneTec.UI.Wpf.Views.RadMessageBox.Alert(DalneTec.UI.Wpf.Resources.StringResources.UnableToProcess);
                    }

                    return param;
                }), imageStream);
            }

            viewModel.IsImageLoading = false;
        }
        #endregion

        #region IDisposable
        public void Dispose()
        {
            // _disposed makes repeated calls do nothing. Any exception from disposing the stream
            // is caught and ignored.
            if (!_disposed)
            {
                _disposed = true;

                try
                {
                    if (_stream != null)
                    {
                        _stream.Dispose();
                        _stream = null;
                    }
                }
                catch (Exception)
                {
                    ;
                }
            }
        }

        #endregion
    }
}
