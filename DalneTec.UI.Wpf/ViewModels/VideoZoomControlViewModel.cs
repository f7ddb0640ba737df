/*
 * Keeps a video pane's zoom, rotation, flip and full-screen state in a shared display-settings
 * object and works out which source region is shown. Zoom commands step ZoomedValue, and its
 * setter recomputes the region through ZoomValueChanged, centring it on the previous region and
 * clamping it to the frame. Every region is written to the settings by UpdateZoom, which also
 * raises ZoomDiagramRectChanged. UpdateZoomSelectionBox mirrors the region as an overlay box at
 * one tenth scale. VideoWidth and VideoHeight must be set before ReinitializeVideoZoomPane,
 * because the region and grid math reads the stored source size.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Devices.IOModules;
using DalneTec.UI.Wpf.DisplaySettings;
using DalneTec.UI.Wpf.Enums;
using DalneTec.UI.Wpf.Views;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels
{
    public class VideoZoomControlViewModel : BindableBase
    {
        #region Constants
        /// <summary>
        /// Equals 0.5625 and turns a width into a 16:9 height; for example, 1920 * 0.5625 = 1080.
        /// </summary>
        public const float WideScreenModeAspect = 9f / 16;
        #endregion
        #region Fields
        /// <summary>
        /// Shared with callers that pass it in; most properties read and write this object
        /// directly, so changes here outlive the view model.
        /// </summary>
        private VideoDisplayControlSettingsBase _displaySettings;
        private ImageSource _zoomImage;
        /// <summary>
        /// Source frame size before rotation, set only through the VideoWidth and VideoHeight
        /// setters, which raise no change notification.
        /// </summary>
        private int _videoWidth;
        private int _videoHeight;
        /// <summary>
        /// Upper bound for ZoomIn; ReinitializeVideoZoomPane sets it to 16 for one camera type and
        /// 8 for the rest.
        /// </summary>
        int _maxZoomLevel = 8;
        private bool _canShowFullScreen;
        private double _zoomGridWidth;
        private double _zoomGridHeight;
        private double _zoomSelectionBoxLeftMargin;
        private double _zoomSelectionBoxTopMargin;
        private double _zoomSelectionBoxWidth;
        private double _zoomSelectionBoxHeight;
        private bool _isZoomSelectionBoxVisible;
        private int _zoomedPercentageValue;

        public event EventHandler<Rect> ZoomDiagramRectChanged;
        #endregion
        #region Constructor
        public VideoZoomControlViewModel(VideoDisplayControlSettingsBase displayControlSettings)
        {
            _displaySettings = displayControlSettings;
            RotateImageCommand = new DelegateCommand(RotateImage);
            ResetCommand = new DelegateCommand(ResetZoom);
            ZoomOutCommand = new DelegateCommand(ZoomOut);
            ZoomInCommand = new DelegateCommand(ZoomIn);
            FullScreenToggleCommand = new DelegateCommand(ToggleFullScreen);
            ExceptionWindowDialog = new DialogService<ExceptionWindow>();
            // Full screen is offered only at 0 or 180 degrees of rotation.
            CanShowFullScreen = IsShowFullScreen();
        }
        #endregion
        #region Commands
        public ICommand FullScreenToggleCommand { get; private set; }
        public ICommand RotateImageCommand { get; private set; }
        public ICommand ResetCommand { get; private set; }
        public ICommand ZoomOutCommand { get; private set; }
        public ICommand ZoomInCommand { get; private set; }

        public IDialogService ExceptionWindowDialog { get; set; }
        #endregion
        #region Properties
        public ImageSource ZoomImage
        {
            get { return _zoomImage; }
            set
            {
                _zoomImage = value;
                RaisePropertyChanged(nameof(ZoomImage));
            }
        }

        /// <summary>
        /// Frame width as displayed; at 90 or 270 degrees the source height becomes the width.
        /// </summary>
        public int RotatedWidth
        {
            get
            {
                if (_displaySettings.ImageRotation == 90d || _displaySettings.ImageRotation == 270d)
                {
                    return _videoHeight;
                }
                else
                {
                    return _videoWidth;
                }
            }
        }

        public int RotatedHeight
        {
            get
            {
                if (_displaySettings.ImageRotation == 90d || _displaySettings.ImageRotation == 270d)
                {
                    return _videoWidth;
                }
                else
                {
                    return _videoHeight;
                }
            }
        }

        /// <summary>
        /// In full screen at 90 or 270 degrees, this returns a 16:9 height of the source height;
        /// for example, 1080 * 0.5625 gives 607 after truncation. Otherwise it returns the stored
        /// width.
        /// </summary>
        public int VideoWidth
        {
            get
            {
                if (_displaySettings.ShowFullScreen)
                {
                    if(_displaySettings.ImageRotation == 90d || _displaySettings.ImageRotation == 270d)
                    {
                        return (int)(_videoHeight * WideScreenModeAspect);
                    }
                }
                return _videoWidth;
            }
            set
            {
                _videoWidth = value;
            }
        }

        public int VideoHeight
        {
            get
            {
                // In full screen, the reported height is the cropped strip height rather than the
                // source height.
                if (_displaySettings.ShowFullScreen)
                {
                    return _displaySettings.FullScreenHeight;
                }
                else
                {
                    return _videoHeight;
                }
            }
            set
            {
                _videoHeight = value;
            }
        }

        public bool CanShowFullScreen
        {
            get { return _canShowFullScreen; }
            set
            {
                _canShowFullScreen = value;
                RaisePropertyChanged(nameof(CanShowFullScreen));
            }
        }
        public bool ShowFullScreen
        {
            get
            {
                return _displaySettings.ShowFullScreen;
            }
            set
            {
                // The guard stops the region being recomputed when the value is unchanged.
                if(_displaySettings.ShowFullScreen != value)
                {
                    _displaySettings.ShowFullScreen = value;
                    RaisePropertyChanged(nameof(ShowFullScreen));
                    UpdateFullScreen();
                }
            }
        }
        public bool IsZoomed
        {
            get { return _displaySettings.IsZoomed; }
            // Only written to the settings; no change notification is raised here.
            private set
            {
                if(_displaySettings.IsZoomed != value)
                {
                    _displaySettings.IsZoomed = value;
                }
            }
        }
        public int ZoomX
        {
            get { return _displaySettings.ZoomX; }
        }
        public int ZoomY
        {
            get { return _displaySettings.ZoomY; }
        }
        public double ZoomWidth
        {
            get { return _displaySettings.ZoomWidth; }
        }
        public double ZoomHeight
        {
            get { return _displaySettings.ZoomHeight; }
        }

        public double ZoomGridWidth
        {
            get { return _zoomGridWidth; }
            set
            {
                _zoomGridWidth = value;
                RaisePropertyChanged(nameof(ZoomGridWidth));
            }
        }
        public double ZoomGridHeight
        {
            get { return _zoomGridHeight; }
            set
            {
                _zoomGridHeight = value;
                RaisePropertyChanged(nameof(ZoomGridHeight));
            }
        }
        public double ZoomSelectionBoxLeftMargin
        {
            get { return _zoomSelectionBoxLeftMargin; }
            set
            {
                _zoomSelectionBoxLeftMargin = value;
                RaisePropertyChanged(nameof(ZoomSelectionBoxLeftMargin));
            }
        }
        public double ZoomSelectionBoxTopMargin
        {
            get { return _zoomSelectionBoxTopMargin; }
            set
            {
                _zoomSelectionBoxTopMargin = value;
                RaisePropertyChanged(nameof(ZoomSelectionBoxTopMargin));
            }
        }
        public double ZoomSelectionBoxWidth
        {
            get { return _zoomSelectionBoxWidth; }
            set
            {
                _zoomSelectionBoxWidth = value;
                RaisePropertyChanged(nameof(ZoomSelectionBoxWidth));
            }
        }
        public double ZoomSelectionBoxHeight
        {
            get { return _zoomSelectionBoxHeight; }
            set
            {
                _zoomSelectionBoxHeight = value;
                RaisePropertyChanged(nameof(ZoomSelectionBoxHeight));
            }
        }
        public bool IsZoomSelectionBoxVisible
        {
            get { return _isZoomSelectionBoxVisible; }
            set
            {
                _isZoomSelectionBoxVisible = value;
                RaisePropertyChanged(nameof(IsZoomSelectionBoxVisible));
            }
        }
        /// <summary>
        /// The factor is 1 for the whole frame, and 2 shows half the width and half the height.
        /// </summary>
        public float ZoomedValue
        {
            get
            {
                return _displaySettings.ZoomValue;
            }
            set
            {
                _displaySettings.ZoomValue = value;
                // Full screen counts as zoomed even at factor 1, because it shows a cropped strip.
                if(value > 1 || _displaySettings.ShowFullScreen)
                {
                    IsZoomed = true;
                }
                else
                {
                    IsZoomed = false;
                }
                ZoomValueChanged();
                // Truncated to an integer, so 1.25 becomes 125.
                ZoomedPercentageValue = (int)(100 * _displaySettings.ZoomValue);
            }
        }
        public int ZoomedPercentageValue
        {
            get { return _zoomedPercentageValue; }
            set
            {
                _zoomedPercentageValue = value;
                RaisePropertyChanged(nameof(ZoomedPercentageValue));
            }
        }
        public double ImageRotation
        {
            get
            {
                return _displaySettings.ImageRotation;
            }
            set
            {
                _displaySettings.ImageRotation = value;
                RaisePropertyChanged(nameof(ImageRotation));
                // Rotation swaps the width and height used for the region, so the region is
                // rebuilt, and full-screen availability is checked again.
                ZoomValueChanged();
                CanShowFullScreen = IsShowFullScreen();
            }
        }
        public bool IsImageXInverted
        {
            get { return _displaySettings.IsXFlipped; }
            set
            {
                _displaySettings.IsXFlipped = value;
                RaisePropertyChanged(nameof(IsImageXInverted));
                // Both flip setters share one mapping from the flip flags to the two transform
                // signs.
                ImageTransformXYValues();
            }
        }
        public bool IsImageYInverted
        {
            get { return _displaySettings.IsYFlipped; }
            set
            {
                _displaySettings.IsYFlipped = value;
                RaisePropertyChanged(nameof(IsImageYInverted));
                ImageTransformXYValues();
            }
        }
        public int ImageTransformY
        {
            get { return _displaySettings.ImageTransformY; }
            set
            {
                _displaySettings.ImageTransformY = value;
                RaisePropertyChanged(nameof(ImageTransformY));
            }
        }
        public int ImageTransformX
        {
            get { return _displaySettings.ImageTransformX; }
            set
            {
                _displaySettings.ImageTransformX = value;
                RaisePropertyChanged(nameof(ImageTransformX));
            }
        }
        #endregion
        #region Private Functions
        private void RotateImage()
        {
            try
            {
                int angle;
                // Full screen steps by 180 so the frame stays at 0 or 180 degrees, the only angles
                // where full screen is offered. The normal mode steps by 90.
                if(_displaySettings.ShowFullScreen)
                {
                    angle = 180;
                }
                else
                {
                    angle = 90;
                }
                // Wraps into the range 0 to 270; for example, (270 + 90) % 360 = 0.
                ImageRotation = (_displaySettings.ImageRotation + angle) % 360;
            }
            catch (Exception ex)
            {
                // Any failure is logged and then shown in the exception dialog, not passed on to
                // the command caller.
                ErrorLogService.Error(GetType(), "Error while rotating the video pane", ex, nameof(RotateImage));
                // Error Service
                ExceptionWindowViewModel exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
            }
        }

        private void FitZoom()
        {
            // Resets when ZoomWidth + ZoomX exceeds the video width, or the same holds for height.
            // A 1920-wide region at X 1 on a 1920-wide video is one such case.
            if (_videoWidth - (_displaySettings.ZoomWidth + _displaySettings.ZoomX) < 0 || _videoHeight - (_displaySettings.ZoomHeight + _displaySettings.ZoomY) < 0)
            {
                // Drops back to the whole frame at factor 1.
                ResetZoom();
            }
        }

        public void ZoomOut()
        {
            // Above 2 the factor drops by whole steps and at 2 or below by quarters, so 3 goes to
            // 2, then 1.75, 1.5, 1.25 and 1. The guard stops it at 1.
            if (ZoomedValue > 1)
            {
                if (ZoomedValue <= 2)
                {
                    ZoomedValue -= 0.25f;
                }
                else
                {
                    ZoomedValue--;
                }
            }
        }

        public void ZoomIn()
        {
            // Mirrors ZoomOut: quarter steps below 2 and whole steps from 2 up. For example, 1.75
            // goes to 2, then 3, and so on until the factor reaches _maxZoomLevel.
            if (ZoomedValue < _maxZoomLevel)
            {
                if (ZoomedValue < 2)
                {
                    ZoomedValue += 0.25f;
                }
                else
                {
                    ZoomedValue++;
                }
            }
        }

        private void ResetZoom()
        {
            try
            {
                // Clears the box first. The ZoomedValue = 1 below redraws it at full frame size
                // outside full screen, and at the strip size in full screen.
                UpdateZoomSelectionBox(0, 0, 0, 0);
                // Has no effect while the stored video size is zero, because UpdateZoom ignores
                // empty sizes.
                UpdateZoom(0, 0, _videoWidth, _videoHeight);
                ZoomedValue = 1;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while reset the zoomed image", ex, nameof(ResetZoom));
                // Error Service
                ExceptionWindowViewModel exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
            }
        }

        private void ToggleFullScreen()
        {
            try
            {
                 // Goes through the property so that UpdateFullScreen runs.
                 ShowFullScreen = !ShowFullScreen;
            }
            catch (Exception ex)
            {
                ErrorLogService.Error(GetType(), "Error while switching between full screen and normal display", ex, nameof(ToggleFullScreen));
                // Error Service
                ExceptionWindowViewModel exceptionWindowViewModel = new ExceptionWindowViewModel(ex);
                ExceptionWindowDialog.ShowDialog(exceptionWindowViewModel);
            }
        }

        private bool IsShowFullScreen()
        {
            // Exact comparison, so angles other than the four set by RotateImage count as not
            // eligible.
            if (_displaySettings.ImageRotation == 0 || _displaySettings.ImageRotation == 180)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void UpdateFullScreen()
        {
            ZoomValueChanged();
            // Same rule as the ZoomedValue setter: zoomed when the factor is above 1, or when full
            // screen is on.
            if(_displaySettings.ZoomValue > 1)
            {
                IsZoomed = true;
            }
            else
            {
                IsZoomed = _displaySettings.ShowFullScreen;
            }
            // Raises the PropertyChanged event declared in this class, after the ShowFullScreen
            // setter has already called RaisePropertyChanged.
            OnPropertyChanged(nameof(ShowFullScreen));
        }

        private void ZoomValueChanged(float zoomValue)
        {
            // An exact factor of 1 skips the centring math and selects the whole unrotated frame.
            if (zoomValue == 1)
            {
                ///Zoom up to 100%
                UpdateZoomSelectionBox(0, 0, _videoWidth, _videoHeight);
                UpdateZoom(0, 0, _videoWidth, _videoHeight);
            }
            else
            {
                int w = _videoWidth;
                int h = _videoHeight;
                // Uses the rotated frame size, so on a 1920x1080 source at 90 degrees w is 1080
                // and h is 1920.
                if (_displaySettings.ImageRotation == 90d | _displaySettings.ImageRotation == 270d)
                {
                    h = _videoWidth;
                    w = _videoHeight;
                }
                // Truncated division; for example, 1920 / 2 = 960 and 1080 / 2 = 540, and a factor
                // of 3 gives 640 by 360.
                int newZoomWidth = (int)(w / zoomValue);
                int newZoomHeight = (int)(h / zoomValue);

                // New origins are derived from the current ZoomX and ZoomY, so these calls must
                // come before UpdateZoom overwrites them.
                int newZoomX = CalculateZoomX(newZoomWidth, w);
                int newZoomY = CalculateZoomY(newZoomHeight, h);

                UpdateZoomSelectionBox(newZoomX, newZoomY, newZoomWidth, newZoomHeight);
                UpdateZoom(newZoomX, newZoomY, newZoomWidth, newZoomHeight);
            }
        }

        private void ZoomValueChanged()
        {
            if (_displaySettings.ShowFullScreen)
            {
                // The full-screen strip spans the whole width with a 16:9 height, for example 1080
                // rows for a 1920-wide source. It is centred vertically around the current region
                // and clamped to the source height.
                _displaySettings.FullScreenHeight = (int)(_videoWidth * WideScreenModeAspect);
                double newZoomY = CalculateZoomY(_displaySettings.FullScreenHeight, _videoHeight);

                UpdateZoomSelectionBox(0, (int)newZoomY, _videoWidth, _displaySettings.FullScreenHeight);
                UpdateZoom(0, (int)newZoomY, _videoWidth, _displaySettings.FullScreenHeight);
            }
            else
            {
                // Not in full screen, so the region follows the current zoom factor.
                ZoomValueChanged(ZoomedValue);
            }
        }

        private int CalculateZoomX(int newZoomWidth, int limit)
        {
            int newZoomX;
            // When the current region spans the whole width, its X is kept, so zooming in from the
            // full frame anchors at the left edge. For example, 1920 to 1536 wide keeps X at 0.
            if(_displaySettings.ZoomX >= 0 && _displaySettings.ZoomWidth == limit)
            {
                newZoomX = _displaySettings.ZoomX;
            }
            else
            {
                // Otherwise the new region keeps the old centre; for example, X 480, width 960 to
                // width 640 gives 480 + 160 = 640.
                newZoomX = (int)(_displaySettings.ZoomX + (_displaySettings.ZoomWidth - newZoomWidth) / 2);
            }

            // Clamped to 0 and then to limit minus the new width. The second clamp wins if the new
            // width is larger than the limit.
            if (newZoomX < 0)
            {
                newZoomX = 0;
            }
            if (newZoomX + newZoomWidth > limit)
            {
                newZoomX = limit - newZoomWidth;
            }
            return newZoomX;
        }

        private int CalculateZoomY(int newZoomHeight, int limit)
        {
            int newZoomY;
            // Same rule as CalculateZoomX on the vertical axis: keep Y when the region spans the
            // whole height, otherwise re-centre, then clamp to 0 and to limit minus the new
            // height.
            if(_displaySettings.ZoomY >= 0 && _displaySettings.ZoomHeight == limit)
            {
                newZoomY = _displaySettings.ZoomY;
            }
            else
            {
                newZoomY = (int)(_displaySettings.ZoomY + (_displaySettings.ZoomHeight - newZoomHeight) / 2);
            }
            if (newZoomY < 0)
            {
                newZoomY = 0;
            }
            if (newZoomY + newZoomHeight > limit)
            {
                newZoomY = limit - newZoomHeight;
            }

            return newZoomY;
        }

        /// <summary>
        /// Shrinks source coordinates by ten to match the zoom grid, which
        /// ReinitializeVideoZoomPane sizes at one tenth of the video. For example, X 640 becomes a
        /// margin of 64. Each call also makes the box visible.
        /// </summary>
        private void UpdateZoomSelectionBox(int x, int y, double width, double height)
        {
            ZoomSelectionBoxLeftMargin = x / 10d;
            ZoomSelectionBoxTopMargin = y / 10d;
            ZoomSelectionBoxHeight = height / 10;
            ZoomSelectionBoxWidth = width / 10;
            IsZoomSelectionBoxVisible = true;
        }

        private void ImageTransformXYValues()
        {
            // At 0 or 180 degrees, or when both flip flags are equal, the X flip sets
            // ImageTransformY and the Y flip sets ImageTransformX. A flag that is set gives -1.
            if (_displaySettings.ImageRotation == 0 || _displaySettings.ImageRotation == 180 || (_displaySettings.IsXFlipped && _displaySettings.IsYFlipped) || (!_displaySettings.IsXFlipped && !_displaySettings.IsYFlipped))
            {
                ImageTransformY = _displaySettings.IsXFlipped ? -1 : 1;
                ImageTransformX = _displaySettings.IsYFlipped ? -1 : 1;
            }
            else
            {
                // At 90 or 270 degrees with exactly one flag set, both signs are inverted. For
                // example, at 90 degrees with only X flipped, ImageTransformY is 1 and
                // ImageTransformX is -1.
                ImageTransformY = _displaySettings.IsXFlipped ? 1 : -1;
                ImageTransformX = _displaySettings.IsYFlipped ? 1 : -1;
            }
        }

        #endregion
        #region Public Functions
        public void UpdateZoom(int x, int y, double width, double height)
        {
            // A zero or negative size leaves the stored region and the event untouched.
            if (width > 0 && height > 0)
            {
                _displaySettings.ZoomX = x;
                _displaySettings.ZoomY = y;
                _displaySettings.ZoomWidth = width;
                _displaySettings.ZoomHeight = height;
                // Marks the settings so the region is drawn again, then reports the same region to
                // ZoomDiagramRectChanged subscribers.
                _displaySettings.ForceZoomRedraw = true;
                OnZoomDiagramRectChanged(new Rect() { X = x, Y = y, Width = width, Height = height});
            }
        }
        #endregion

        internal void ReinitializeVideoZoomPane(Cameras cameraType, int width, int height)
        {
            // Integer division comes first; for example, a height of 1080 gives 1080 / 16 = 67,
            // and 67 * 9 = 603.
            _displaySettings.FullScreenHeight = height / 16 * 9; 
            // An active zoom keeps its region size; otherwise the region is reset to the full new
            // size.
            if (!IsZoomed)
            {
                _displaySettings.ZoomWidth = width;
                _displaySettings.ZoomHeight = height;
            }
            ZoomSelectionBoxWidth = _videoWidth / 10d;
            ZoomSelectionBoxHeight = _videoHeight / 10d;
            ZoomGridWidth = _videoWidth / 10d;
            ZoomGridHeight = _videoHeight / 10d;
            _maxZoomLevel = cameraType == Cameras.PowerVisionOmegaHDSI ? 16 : 8;

            // SetDisplaySettings goes through the ZoomedValue setter, which overwrites ZoomX and
            // ZoomY. The origin is saved here and put back after it, while the recomputed width
            // and height are kept.
            int x = _displaySettings.ZoomX;
            int y = _displaySettings.ZoomY;
            SetDisplaySettings();
            _displaySettings.ZoomX = x;
            _displaySettings.ZoomY = y;
            UpdateZoomSelectionBox(_displaySettings.ZoomX, _displaySettings.ZoomY, _displaySettings.ZoomWidth, _displaySettings.ZoomHeight);
            // Runs last so that a restored origin which pushes the region past the frame edge
            // falls back to the whole frame.
            FitZoom();
        }

        public void SetDisplaySettings()
        {
            // Assigning the stored factor back through the setter rebuilds the region, IsZoomed
            // and the percentage from the saved settings.
            ZoomedValue = _displaySettings.ZoomValue;
            if(_displaySettings.ShowFullScreen)
            {
                UpdateFullScreen();
            }
        }

        internal void OnZoomDiagramRectChanged(Rect rect)
        {
            ZoomDiagramRectChanged?.Invoke(this, rect);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
