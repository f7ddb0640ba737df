/*
 * Draws a stack of Direct2D layers on a dedicated background thread and shows the result in a WPF
 * Image, either through a D3DImage backed by a D3D9 view of a shared Direct3D 11 texture, or by
 * copying pixels into a WriteableBitmap in software mode. On each WPF rendering pass the UI thread
 * sets a reset event. The render thread then wakes and, under _renderLock, rebuilds the device or
 * its surfaces when needed. It passes queued mouse events to the layers and redraws when a visible
 * layer asks for it. It copies the frame into the staging texture and sets _wpfUpdateRequired. The
 * next rendering pass publishes that frame, using only TryEnter on the lock. Resizes, display
 * changes, a switch of the software setting and device loss all mark the child resources invalid,
 * so the render thread recreates them.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Policy;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DalneTec.Common;

using Microsoft.Win32;

using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.Direct3D11;
using SharpDX.Direct3D9;
using SharpDX.Mathematics.Interop;
using SharpDX.WIC;

using WpfImage = System.Windows.Controls.Image;

namespace DalneTec.UI.Wpf.D2D
{
    public sealed partial class D2DLayeredControl : UserControl, IDisposable
    {
        /// <summary>
        /// Debounce delay after a resize or mode switch starts _resizeSurfaceTimeoutStopwatch; once
        /// more than this many milliseconds have passed, the render thread releases and rebuilds
        /// the child surfaces.
        /// </summary>
        const int RegenAwaitMilliSecond = 100;
        const int LockFailDropThreshold = 5;

        /// <summary>
        /// Chooses the CPU copy path (WriteableBitmap) over the shared-surface path (D3DImage);
        /// read from settings and flipped by Settings_SettingChanged.
        /// </summary>
        bool _softwareMode;
        bool _disposed;
        readonly bool _designMode;
        /// <summary>
        /// False whenever the render surfaces must be rebuilt; cleared from both the UI thread and
        /// the render thread, and set to true only by a successful CreateSurfaces on the render
        /// thread.
        /// </summary>
        bool _childResourcesValid = false;
        /// <summary>
        /// Set by PushMouseEvents on the render thread and consumed on the UI thread in
        /// CompositionTarget_Rendering, because Cursor may only be assigned on the UI thread.
        /// </summary>
        bool _updateCursor;
        /// <summary>
        /// The three counters below count events within the current five-second window and are
        /// reset together in CompositionTarget_Rendering.
        /// </summary>
        int _frameRateWpfImageUpdateCounter;
        int _frameRateRenderLoopCounter;
        int _frameRateWpfRenderPassesCounter;

        readonly D2DDeviceResources _deviceResource;
        readonly Thread _renderThread;
        readonly CancellationTokenSource _renderThreadCancellationTokenSource;
        readonly SettingsBase _settingsBase;

        D2DLayerCollection _layerCollection = new D2DLayerCollection();
        /// <summary>
        /// Guards the layer collection. The render thread takes it nested inside _renderLock, so
        /// any code that needs both must take _renderLock first.
        /// </summary>
        readonly object _viewCollectionLock = new object();
        /// <summary>
        /// Serialises device and surface state between the render thread and the UI-thread
        /// handlers; it also keeps the render thread's writes into the software bitmap apart from
        /// the UI thread publishing it.
        /// </summary>
        readonly object _renderLock = new object();
        Cursor _mouseCursor = Cursors.Arrow;

        readonly Stopwatch _framerateStopwatch = Stopwatch.StartNew();

        /// <summary>
        /// Filled by the mouse handlers on the UI thread and drained by PushMouseEvents on the
        /// render thread.
        /// </summary>
        ConcurrentQueue<MouseEvent> _pendingMouseEvents = new();

        /// <summary>
        /// Set once per WPF rendering pass, which paces the render thread to the WPF frame rate;
        /// the render thread waits on it for up to 200 ms at a time.
        /// </summary>
        readonly ManualResetEventSlim _renderTriggerResetEvent = new ManualResetEventSlim();

        // This stopwatch would be started when there is a resize request
        // and after a timeout elapsed, would cause the release of all child resources
        // before allocating new ones.
        // WPF presenters - there were requiring the original surface to live
        // for a small time after resize event.
        readonly Stopwatch _resizeSurfaceTimeoutStopwatch = new Stopwatch();

        D3DImage? _wpfD3DImage;
        WriteableBitmap? _wpfSoftImage;
        /// <summary>
        /// Back buffer address cached on the UI thread when the bitmap is created, so the render
        /// thread can copy pixels into it without touching the WPF object.
        /// </summary>
        nint _wpfSoftImageBfrPtr;
        /// <summary>
        /// Always the full surface, so each publish marks the whole image dirty.
        /// </summary>
        Int32Rect _wpfImageRectangle;

        // Indicates the UI component needs the main thread to just update the source bitmap
        bool _wpfUpdateRequired;

        // Indicates the UI component needs the main thread to adjust to a
        // new content size
        bool _wpfImageResizeRequired;

        // Indicates the software upate mode bitmap object not connected to the ViewModel
        bool _updateVm;

        // Indicates the software upate mode bitmap locking failure counter
        int _lockFailCount = 0;

        /// <summary>
        /// D3D9 surface opened from the shared staging texture; this is the back buffer handed to
        /// the D3DImage in hardware mode.
        /// </summary>
        Surface? _dx9Surface;
        /// <summary>
        /// Texture behind the Direct2D target bitmap; each frame is copied from here into
        /// _stagingTexture.
        /// </summary>
        Texture2D? _renderTexture;
        /// <summary>
        /// Copy destination: a shared texture in hardware mode, a CPU-readable staging texture in
        /// software mode.
        /// </summary>
        Texture2D? _stagingTexture;
        /// <summary>
        /// Direct2D target wrapping _renderTexture. The four resources above are registered as
        /// child resources of _deviceResource, so DisposeChildResources frees them.
        /// </summary>
        Bitmap1? _masterD2DRenderTarget;

        /// <summary>
        /// Stopwatch containing information about the D2D Paint Instance
        /// Minimum, Maximum, Average.
        /// </summary>
        readonly RenderStats _renderTimingStats = new();

        /// <summary>
        /// Stopwatch containing information about the Wpf Mouse Events handling
        /// Minimum, Maximum, Average.
        /// </summary>
        readonly RenderStats _mouseEventTimingStats = new();

        public bool Sleep { get; set; }

        /// <summary>
        /// Setup order matters: fields, handlers and the token source are ready before the render
        /// thread starts, because the thread reads them at once.
        /// </summary>
        public D2DLayeredControl()
        {
            InitializeComponent();

            // If the settings service cannot be resolved, the control falls back to hardware mode
            // and _settingsBase stays null, which Dispose checks for.
            try
            {
                _settingsBase = CommonServiceLocator.ServiceLocator.Current.GetInstance<SettingsBase>();
                _settingsBase.SettingChanged += Settings_SettingChanged;
                _softwareMode = _settingsBase.DisplaySettings.UseSoftwareUIUpdate;
            }
            catch
            {
                _softwareMode = false;
            }

            // Design mode counts as either the WPF designer flag or a design-time licence usage
            // mode.
            _designMode = DesignerProperties.GetIsInDesignMode(this);
            _designMode |= System.ComponentModel.LicenseManager.UsageMode == System.ComponentModel.LicenseUsageMode.Designtime;

            _deviceResource = new D2DDeviceResources(this);
            _deviceResource.DeviceResourcesLost += _deviceResource_DeviceResourcesLost;

            // In the designer, the control only shows a green background; no view model, handlers
            // or render thread are created, so _renderThread and its token source stay null.
            if (_designMode)
            {
                WpfImageControl.Visibility = Visibility.Hidden;
                Background = new System.Windows.Media.SolidColorBrush(Colors.Green);
                return;
            }

            var viewModel = new ViewModel();
            DataContext = viewModel;

            _pendingMouseEvents = new();
            this.WpfImageControl.MouseDown += WpfImageControl_MouseDown;
            this.WpfImageControl.MouseUp += WpfImageControl_MouseUp;
            this.WpfImageControl.MouseEnter += WpfImageControl_MouseEnter;
            this.WpfImageControl.MouseLeave += WpfImageControl_MouseLeave;
            this.WpfImageControl.MouseMove += WpfImageControl_MouseMove;
            this.WpfImageControl.MouseWheel += WpfImageControl_MouseWheel;

            // The flag records whether the handler is attached, so the display-change handlers can
            // detach it and attach it again without doing so twice.
            CompositionTarget.Rendering += CompositionTarget_Rendering;
            _renderEventHooked = true;

            SystemEvents.DisplaySettingsChanging += SystemEvents_DisplaySettingsChanging;
            SystemEvents.DisplaySettingsChanged += SystemEvents_DisplaySettingsChanged;

            _renderThread = new Thread(RenderThread)
            {
                Name = "D2DLayeredControl"
            };

            _renderThreadCancellationTokenSource = new CancellationTokenSource();
            _renderThread.Start();
        }

        /// <summary>
        /// When the display settings change the software-mode flag, this runs under _renderLock. It
        /// detaches the D3DImage back buffer synchronously on the dispatcher and drops both WPF
        /// images. It flips the mode and starts the resize stopwatch. About 100 ms later the render
        /// thread releases the child resources, and CreateSurfaces rebuilds the staging texture in
        /// the form the new mode needs.
        /// </summary>
        private void Settings_SettingChanged(object? sender, SettingChangedEventArgs e)
        {
            if (e.SettingName == nameof(_settingsBase.DisplaySettings))
            {
                if (_softwareMode != _settingsBase.DisplaySettings.UseSoftwareUIUpdate)
                {
                    lock (_renderLock)
                    {
                        if (_wpfD3DImage != null)
                        {
                            Application.Current.Dispatcher.Invoke(() => {
                                _wpfD3DImage.Lock();
                                _wpfD3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, 0);
                                _wpfD3DImage.Unlock();                                
                            });
                            _wpfD3DImage = null;
                        }
                        _wpfSoftImage = null;

                        _softwareMode = _settingsBase.DisplaySettings.UseSoftwareUIUpdate;
                        // Start rather than Restart: if a resize debounce is already running, its
                        // elapsed time is kept.
                        _resizeSurfaceTimeoutStopwatch.Start();
                    }
                }                
            }
        }

        bool _renderEventHooked = false;
        /// <summary>
        /// After a display change, clears the published image and attaches the rendering handler
        /// again if the Changing handler removed it. It then releases the whole device, so the
        /// render thread reinitialises it step by step on later iterations.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object? sender, EventArgs e)
        {
            (DataContext as ViewModel).D3DOutputImage = null;
            _wpfD3DImage = null;
       
            if(!_renderEventHooked)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
                _renderEventHooked = true;
            }

            lock (_renderLock)
            {
                _deviceResource.ReleaseDeviceNow();
            }
        }

        /// <summary>
        /// Before a display change, detaches the D3D9 surface from the D3DImage and removes the
        /// rendering handler. The render thread then gets no triggers and only times out every 200
        /// ms, while the device is released.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanging(object? sender, EventArgs e)
        {
            if (_wpfD3DImage != null && !_softwareMode)
            {
                _wpfD3DImage.Lock();
                _wpfD3DImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, 0, true);
                _wpfD3DImage.Unlock();
            }

            CompositionTarget.Rendering -= CompositionTarget_Rendering;
            _renderEventHooked = false;
            (DataContext as ViewModel).D3DOutputImage = null;
            _wpfD3DImage = null;
            lock (_renderLock)
            {
                _deviceResource.ReleaseDeviceNow();
            }
        }

        /// <summary>
        /// Raised when the device resources are lost; it marks the surfaces for rebuild and clears
        /// the bound image synchronously on the dispatcher. It also drops both WPF images, so the
        /// next publish creates fresh ones.
        /// </summary>
        private void _deviceResource_DeviceResourcesLost(D2DDeviceResources resourcesHolder)
        {

            _childResourcesValid = false;
            Application.Current.Dispatcher.Invoke(() =>
            {
                ViewModel? vm = DataContext as ViewModel;
                vm.D3DOutputImage = null;
            });
            _wpfD3DImage = null;
            _wpfSoftImage = null;
        }

        /// <summary>
        /// Runs Dispose from the finalizer thread when the control was not disposed explicitly.
        /// </summary>
        ~D2DLayeredControl()
        {
            Dispose();
        }

        /// <summary>
        /// Runs on the UI thread once per WPF frame. It applies any cursor the layers chose and
        /// publishes a finished frame. Exceptions are swallowed so the trigger below is still set
        /// and the render thread keeps running.
        /// </summary>
        private void CompositionTarget_Rendering(object? sender, EventArgs e)
        {
            try
            {
                if (_updateCursor)
                {
                    _updateCursor = false;
                    Cursor = _mouseCursor;
                }

                this.UpdateWpfBitmap();
            }
            catch (Exception )
            {
            }

            _renderTriggerResetEvent.Set();
            
            _frameRateWpfRenderPassesCounter++;
            // Every five seconds the rates are worked out and all counters and timing stats are
            // reset. For example, 300 passes in 5.01 s gives about 59.9 passes per second.
            if (_framerateStopwatch.ElapsedMilliseconds > 5*1000)
            {
                float seconds = _framerateStopwatch.ElapsedMilliseconds / 1000.0f;
                float _fps1 = _frameRateWpfRenderPassesCounter / seconds;
                float _fps2 = _frameRateWpfImageUpdateCounter / seconds;
                float _fps3 = _frameRateRenderLoopCounter / seconds;

                _frameRateWpfRenderPassesCounter = 0;
                _frameRateWpfImageUpdateCounter = 0;
                _frameRateRenderLoopCounter = 0;
                
                _framerateStopwatch.Restart();
                _renderTimingStats.Clear();
                _mouseEventTimingStats.Clear();
            }
        }

        /// <summary>
        /// Publishes the last rendered frame to WPF, but only when the render thread has finished
        /// one since the last successful publish.
        /// </summary>
        private void UpdateWpfBitmap()
        {
            if (!_wpfUpdateRequired)
                return;

            // Do not block main thread with continous calls to lock if the renderloop is busy
            if(!Monitor.TryEnter(_renderLock))
                return;

            try
            {
                // While the device is still being initialised there is nothing to show;
                // _wpfUpdateRequired stays set, so the next pass tries again.
                if(_deviceResource.DeviceResourceState != D2DDeviceResources.ResourceStates.Ready)
                {
                    return;
                }

                // An invalid device is released here; the render thread sees the state change and
                // rebuilds it.
                if(!_deviceResource.CheckDeviceValidity())
                {
                    _deviceResource.ReleaseDeviceNow();
                    return;
                }

                if (_softwareMode)
                {
                    UpdateWpfSoftwareImage();
                }
                else
                {
                    UpdateWpfD3dImage();
                }

                WpfImageControl.Visibility = Visibility.Visible;
                // A new image source or a new surface size makes the Image control measure again.
                if (_wpfImageResizeRequired)
                {
                    _wpfImageResizeRequired = false;
                    WpfImageControl.InvalidateMeasure();
                }
            }
            finally
            {
                Monitor.Exit(_renderLock);
            }
        }

        /// <summary>
        /// Hardware path: points the D3DImage at the shared D3D9 surface and marks it dirty so WPF
        /// composes the new frame.
        /// </summary>
        private void UpdateWpfD3dImage()
        {
            // Snapshots of the fields, because other threads may set them to null while this runs.
            D3DImage? img = _wpfD3DImage;
            Surface? dx9Surface = _dx9Surface;

            // No D3D9 surface exists yet (or in software mode), so there is nothing to attach.
            if (dx9Surface == null)
                return;

            // The D3DImage is created lazily and bound through the view model; the resize flag
            // makes layout pick up its size.
            if (img == null)
            {
                _wpfD3DImage = new D3DImage();
                (DataContext as ViewModel).D3DOutputImage = _wpfD3DImage;
                _wpfImageResizeRequired = true;
                img = _wpfD3DImage;
            }

            if (!_childResourcesValid)
                return;

            // Waits at most 50 ms for the front buffer. A failure counts toward a shared counter;
            // on the sixth failure in a row the image is dropped, and the next call creates and
            // binds a new one.
            if (!img.TryLock(new(TimeSpan.FromSeconds(0.05))))
            {
                _lockFailCount++;

                if(_lockFailCount > 5)
                {
                    _wpfD3DImage = null;
                    (DataContext as ViewModel).D3DOutputImage = null;
                    _lockFailCount = 0;
                }

                return;
            }

            _lockFailCount = 0;

            // The back buffer is set again on every frame with software fallback enabled; the
            // full-surface dirty rect makes WPF read the whole surface.
            img.SetBackBuffer(D3DResourceType.IDirect3DSurface9, dx9Surface.NativePointer, true);
            img.AddDirtyRect(_wpfImageRectangle);
            img.Unlock();
            // Cleared only after a successful publish, so a failed lock is retried on the next
            // rendering pass.
            _wpfUpdateRequired = false;

            _frameRateWpfImageUpdateCounter++;
        }

        /// <summary>
        /// Software path: the first call only creates a Bgra32 bitmap at 96 DPI, sized to the
        /// Direct2D target, caches its back buffer pointer and returns. From then on, RenderLayers
        /// copies each frame into that buffer, and this method publishes it by marking the dirty
        /// rect.
        /// </summary>
        private void UpdateWpfSoftwareImage()
        {
            WriteableBitmap? bmp = _wpfSoftImage;

            if (bmp == null)
            {
                _wpfSoftImage = new WriteableBitmap(
                    _masterD2DRenderTarget.PixelSize.Width,
                    _masterD2DRenderTarget.PixelSize.Height,
                    96, 96, System.Windows.Media.PixelFormats.Bgra32, null);
                _wpfSoftImageBfrPtr = _wpfSoftImage.BackBuffer;

                // The bitmap is bound to the view model only after its first publish; _updateVm
                // records that binding still has to happen.
                _updateVm = true;
                return;
            }

            if (!_childResourcesValid)
                return;

            // Same 50 ms lock and the same six-failure drop rule as the D3DImage path, sharing
            // _lockFailCount.
            if (!bmp.TryLock(new Duration(TimeSpan.FromSeconds(0.05))))
            {
                _lockFailCount++;

                if (_lockFailCount > 5)
                {
                    _wpfSoftImage = null;
                    (DataContext as ViewModel).D3DOutputImage = null;
                    _lockFailCount = 0;
                }

                return;
            }

            _lockFailCount = 0;            

            // The pixels are already in the back buffer, written by the render thread under
            // _renderLock, which this method also holds; the dirty rect plus Unlock makes WPF take
            // them.
            bmp.AddDirtyRect(_wpfImageRectangle);
            bmp.Unlock();
            _wpfUpdateRequired = false;
            _frameRateWpfImageUpdateCounter++;

            // The first publish binds the bitmap and asks for a remeasure, since the image source
            // changed.
            if (_updateVm)
            {
                (DataContext as ViewModel).D3DOutputImage = _wpfSoftImage;
                _updateVm = false;
                _wpfImageResizeRequired = true;
            }
        }

        /// <summary>
        /// Render thread loop until cancellation. It waits for the UI trigger and, under
        /// _renderLock, brings the device and surfaces to a usable state. It then dispatches mouse
        /// events and draws when needed.
        /// </summary>
        private void RenderThread()
        {
            CancellationToken token = _renderThreadCancellationTokenSource.Token;
            var timingStopwatch = new Stopwatch();
            // Set after a setup step that did not finish; the next iteration then sleeps 200 ms
            // and discards the pending trigger, so retries happen about five times a second
            // instead of once per WPF frame.
            bool forceUpdateOnce = false;
            while (!token.IsCancellationRequested)
            {
                if (forceUpdateOnce)
                {
                    forceUpdateOnce = false;
                    Thread.Sleep(200);
                    _renderTriggerResetEvent.Reset();
                }
                // A 200 ms timeout keeps the loop checking the cancellation token even when no
                // rendering passes arrive.
                if (!_renderTriggerResetEvent.Wait(200))
                {
                    continue;
                }
                else
                    _renderTriggerResetEvent.Reset();

                if (token.IsCancellationRequested)
                    break;

                bool triggerPaint = false;

                lock (_renderLock)
                {
                    // While the device is not ready, each iteration runs one initialisation step
                    // and discards queued mouse events, since there is no surface to hit-test
                    // against. Nothing is initialised while the control is under 5×5.
                    if (_deviceResource.DeviceResourceState != D2DDeviceResources.ResourceStates.Ready)
                    {
                        _childResourcesValid = false;
                        forceUpdateOnce = true;

                        if (!CheckControlSize())
                            continue;

                        _deviceResource.PerformDeviceInitStep();
                        _pendingMouseEvents.Clear();
                        continue;
                    }

                    // Resize debounce: OnRenderSizeChanged starts the stopwatch only if it is not
                    // running. For resizes at 0, 40 and 90 ms, the first iteration after 100 ms
                    // releases the surfaces, and they are rebuilt at the size in effect at that
                    // moment.
                    if (_resizeSurfaceTimeoutStopwatch.ElapsedMilliseconds > RegenAwaitMilliSecond)
                    {
                        _resizeSurfaceTimeoutStopwatch.Stop();
                        _resizeSurfaceTimeoutStopwatch.Reset();
                        ReleaseChildResources();
                    }

                    // Rebuild: free the old children, check the size, then create the surfaces. If
                    // creation fails, the whole device is released and setup is retried after the
                    // throttle sleep.
                    if (!_childResourcesValid)
                    {
                        _deviceResource.DisposeChildResources();

                        if (!CheckControlSize())
                        {
                            forceUpdateOnce = true;
                            continue;
                        }

                        _childResourcesValid = CreateSurfaces();

                        if (!_childResourcesValid)
                        {
                            forceUpdateOnce = true;
                            _deviceResource.ReleaseDeviceNow();
                            _pendingMouseEvents.Clear();
                            continue;
                        }

                        // A fresh surface has no content, so a paint is forced even if no layer
                        // asked for one.
                        triggerPaint = true;
                        _wpfImageResizeRequired = true;

                        if (_softwareMode)
                        {
                            // The old bitmap has the previous size; dropping it makes
                            // UpdateWpfSoftwareImage create one matching the new target.
                            _wpfSoftImage = null;
                        }

                        // Re-attach the device context to the new target
                        lock (_viewCollectionLock)
                        {
                            if (Layers == null)
                            {
                                continue;
                            }

                            // The device context targets the new bitmap, and each layer is told
                            // about it so it can rebuild any resources tied to the context.
                            _deviceResource.D2DDeviceContext.Target = _masterD2DRenderTarget;
                            foreach (D2DLayer layer in _layerCollection)
                            {
                                layer.D2DRenderTargetChanged(_deviceResource.D2DDeviceContext);
                            }
                        }
                    }
                }

                // Mouse events are dispatched before the redraw check so that a layer reacting to
                // input can request a render in the same iteration. Elapsed ticks are turned into
                // milliseconds for the stats.
                try
                {
                    timingStopwatch.Restart();
                    PushMouseEvents();
                    _mouseEventTimingStats.SubmitResult(1000f * (float)timingStopwatch.ElapsedTicks / (float)Stopwatch.Frequency);
                    triggerPaint |= CheckLayersRedrawNeeded();
                }
                catch (Exception)
                {
                    continue;
                }

                // Draws only when the surfaces were just rebuilt or a visible layer requests it.
                if (triggerPaint)
                {
                    timingStopwatch.Restart();
                    RenderLayers();
                    _renderTimingStats.SubmitResult(1000f * (float)timingStopwatch.ElapsedTicks / (float)Stopwatch.Frequency);
                }
            }
        }

        /// <summary>
        /// Draws all visible layers into the master target, copies the result into the staging
        /// texture and, in software mode, into the WriteableBitmap back buffer. The UI thread is
        /// then signalled through _wpfUpdateRequired.
        /// </summary>
        private unsafe void RenderLayers()
        {
            lock (_renderLock)
            {
                SharpDX.Direct2D1.DeviceContext d2DDeviceContext = _deviceResource.D2DDeviceContext;

                // Without a device context the device is released for reinitialisation; without a
                // target, only the surfaces are marked for rebuild.
                if (d2DDeviceContext == null)
                {
                    _deviceResource.ReleaseDeviceNow();
                    return;
                }
                else if (_masterD2DRenderTarget == null)
                {
                    _childResourcesValid = false;
                    return;
                }

                try
                {
                    d2DDeviceContext.Target = _masterD2DRenderTarget;

                    int layerCount = 0;
                    d2DDeviceContext.BeginDraw();

                    lock (_viewCollectionLock)
                    {
                        var layers = Layers;

                        if(layers == null)
                        {
                            return;
                        }

                        // Layers draw in collection order, so index 0 is at the bottom; mouse
                        // dispatch walks the other way so that the topmost layer sees events
                        // first.
                        foreach (D2DLayer layer in layers)
                        {
                            if (layer.Visible)
                            {
                                layerCount++;
                                layer.D2DDraw(d2DDeviceContext);
                            }
                        }
                    }

                    // With no visible layer, the surface is filled with a fixed colour.
                    if(layerCount == 0)
                    {
                        d2DDeviceContext.Clear(new RawColor4(0.8f, 1.0f, 0.0f, 0.8f));
                    }

                    d2DDeviceContext.Flush();
                    // Device removed, reset or hung means the whole device is released; any other
                    // draw failure only marks the surfaces for rebuild.
                    Result res = d2DDeviceContext.TryEndDraw(out long _, out long _);
                    if(res.Failure)
                    {
                        if (res == SharpDX.DXGI.ResultCode.DeviceRemoved || res == SharpDX.DXGI.ResultCode.DeviceReset || res == SharpDX.DXGI.ResultCode.DeviceHung)
                        {
                            _deviceResource.ReleaseDeviceNow();
                        }                            

                        _childResourcesValid = false;
                        return;
                    }

                    SharpDX.Direct3D11.Device? d3D11Device = _deviceResource.D3d11Device;

                    if(d3D11Device == null)
                        return;

                    if(_renderTexture == null || _stagingTexture == null)
                        return;

                    // Copies the finished frame into the staging texture: the shared texture WPF
                    // reads through D3D9 in hardware mode, the CPU-readable one in software mode.
                    // The flush submits the copy before WPF reads it.
                    d3D11Device.ImmediateContext.CopyResource(_renderTexture, _stagingTexture);
                    d3D11Device.ImmediateContext.Flush();

                    _wpfUpdateRequired = true;
                    _frameRateRenderLoopCounter++;

                    // The mapped rows may be padded (RowPitch); the bitmap rows are packed. For a
                    // width of 1001, w is 4004 bytes per row, taken from an offset of i × RowPitch
                    // and written at i × 4004.
                    if(_softwareMode && _wpfSoftImage != null)
                    {
                        SharpDX.DataBox databox = d3D11Device.ImmediateContext.MapSubresource(_stagingTexture, 0, SharpDX.Direct3D11.MapMode.Read, SharpDX.Direct3D11.MapFlags.None);

                        byte* inb = (byte*)databox.DataPointer;
                        byte* outb = (byte*)_wpfSoftImageBfrPtr;
                        int h = d2DDeviceContext.PixelSize.Height;
                        int w = 4 * d2DDeviceContext.PixelSize.Width;
                        for (int i = 0; i < h; i++) 
                        {
                            System.Buffer.MemoryCopy(inb + i * databox.RowPitch, outb + i * w, w, w);
                        }

                        d3D11Device.ImmediateContext.UnmapSubresource(_stagingTexture, 0);
                    }
                }
                catch (Exception )
                {
                    // Any exception during drawing or copying releases the whole device, so it is
                    // rebuilt from scratch.
                    _deviceResource.ReleaseDeviceNow();
                    return;
                }
            }
        }

        /// <summary>
        /// True when at least one visible layer reports RequiresRender; an empty or null collection
        /// gives false.
        /// </summary>
        private bool CheckLayersRedrawNeeded()
        {
            lock (_viewCollectionLock)
            {
                if(Layers == null)
                {
                    return false;
                }

                bool ret = false;
                foreach(D2DLayer layer in Layers)
                {
                    ret |= layer.RequiresRender && layer.Visible;
                }
                return ret;
            }
        }

        /// <summary>
        /// Drains the mouse queue into the layers. A Move is skipped when the next queued event is
        /// also a Move, so only the last move of a run is delivered: Move, Move, Down, Move
        /// delivers the second Move, the Down and the final Move.
        /// </summary>
        private void PushMouseEvents()
        {
            lock (_viewCollectionLock)
            {
                if (Layers == null)
                {
                    return;
                }

                Cursor hostControlCursor = _mouseCursor;

                while(!_pendingMouseEvents.IsEmpty)
                {
                    if (_pendingMouseEvents.TryDequeue(out MouseEvent me))
                    {
                        if (me.EventType == MouseEvent.MouseEventType.Move
                            && !_pendingMouseEvents.IsEmpty 
                            && _pendingMouseEvents.TryPeek(out MouseEvent newMe) 
                            && newMe.EventType == MouseEvent.MouseEventType.Move)
                        {
                            // Discard duplicated move events.
                            continue;
                        }

                        // Each event starts with the current cursor. Layers are visited from the
                        // last index to the first until one sets Handled, and any layer may change
                        // me.Cursor. The cursor carries over from event to event.
                        me.Cursor = hostControlCursor;
                        for (int i = Layers.Count - 1; i >= 0; i--)
                        {
                            Layers[i].OnMouseEvent(me);
                            hostControlCursor = me.Cursor;
                            if (me.Handled)
                                break;
                        }
                    }
                }

                // The new cursor cannot be applied on this thread; the UI thread applies it on its
                // next rendering pass.
                if (_mouseCursor != hostControlCursor)
                {
                    _mouseCursor = hostControlCursor;
                    _updateCursor = true;
                }
            }
        }

        /// <summary>
        /// Surfaces are created only when both sides are at least 5 device-independent units, so a
        /// collapsed or hidden control does not allocate textures.
        /// </summary>
        private bool CheckControlSize()
        {
            if (ActualWidth < 5)
                return false;

            if (ActualHeight < 5)
                return false;

            return true;
        }

        /// <summary>
        /// Creates the Direct3D 11 render texture with its Direct2D target bitmap and the staging
        /// texture. In hardware mode it also creates a D3D9 surface over the shared staging
        /// texture. It returns false, leaving the fields as they were, when any device is missing,
        /// the control is too small or a step fails.
        /// </summary>
        private bool CreateSurfaces()
        {
            SharpDX.Direct3D9.DeviceEx? d3d9Device = _deviceResource.D3D9Device;
            SharpDX.Direct3D11.Device? d3d11Device = _deviceResource.D3d11Device;
            SharpDX.Direct2D1.DeviceContext? d2dDeviceContext = _deviceResource.D2DDeviceContext;

            if (d3d9Device == null || d3d11Device == null || d2dDeviceContext == null)
                return false;

            // ActualWidth and ActualHeight are truncated and used directly as pixel counts; 300.7
            // × 200.2 becomes a 300 × 200 surface.
            Size2 size = new((int)ActualWidth, (int)ActualHeight);
            int surfaceWidth = size.Width;
            int surfaceHeight = size.Height;

            // Check if the control was resized and no child surface resources should not be created.
            if (!CheckControlSize())
                return false;

            // Create a Shared Direct3D surface that will be used as each frame's render target.
            // This is the texture that will be rendered by Direct2D.
            try
            {
                SharpDX.Direct3D11.Texture2DDescription renderTextureDesc = new()
                {
                    ArraySize = 1,
                    BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                    CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                    Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                    MipLevels = 1,
                    OptionFlags = ResourceOptionFlags.None,
                    SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                    Usage = SharpDX.Direct3D11.ResourceUsage.Default,
                    Width = surfaceWidth,
                    Height = surfaceHeight
                };

                var renderTexture = new SharpDX.Direct3D11.Texture2D(d3d11Device, renderTextureDesc);
                // Registered at once, so it is freed by DisposeChildResources even if a later step
                // fails.
                _deviceResource.AddChildResource(renderTexture);

                using SharpDX.DXGI.Surface? surface = renderTexture.QueryInterface<SharpDX.DXGI.Surface>(); 

                if (surface == null)
                {
                    return false;
                }

                // Direct2D draws into this bitmap, which wraps the DXGI surface of the render
                // texture.
                var d2dRenderTarget = new Bitmap1(d2dDeviceContext, surface);
                _deviceResource.AddChildResource(d2dRenderTarget);

                SharpDX.Direct3D11.Texture2DDescription stagingTextureDesc = new()
                {
                    ArraySize = 1,
                    BindFlags = BindFlags.RenderTarget | BindFlags.ShaderResource,
                    CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.None,
                    Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                    MipLevels = 1,
                    OptionFlags = ResourceOptionFlags.Shared,
                    SampleDescription = new SharpDX.DXGI.SampleDescription(1, 0),
                    Usage = SharpDX.Direct3D11.ResourceUsage.Default,
                    Width = surfaceWidth,
                    Height = surfaceHeight
                };

                // Software mode needs a CPU-readable copy; staging resources take no bind flags
                // and cannot be shared.
                if (_softwareMode)
                {
                    stagingTextureDesc.CpuAccessFlags = SharpDX.Direct3D11.CpuAccessFlags.Read;
                    stagingTextureDesc.Usage = SharpDX.Direct3D11.ResourceUsage.Staging;
                    stagingTextureDesc.BindFlags = BindFlags.None;
                    stagingTextureDesc.OptionFlags = ResourceOptionFlags.None;
                }

                var stagingTexture = new SharpDX.Direct3D11.Texture2D(d3d11Device, stagingTextureDesc);
                _deviceResource.AddChildResource(stagingTexture);

                // Create a surface that we can render D3D9 content into.
                if (!_softwareMode)
                {                    
                    using (SharpDX.DXGI.Resource? res = stagingTexture.QueryInterface<SharpDX.DXGI.Resource>())
                    {
                        if (res == null || res.SharedHandle == IntPtr.Zero)
                        {
                            return false;
                        }

                        var sharedHandle = res.SharedHandle;
                        // Opens the shared staging texture in D3D9. A8R8G8B8 has the same byte
                        // layout as B8G8R8A8, so both APIs see the same pixels, and surface level
                        // 0 is what the D3DImage displays.
                        var sharedTexture = new Texture(d3d9Device, surfaceWidth, surfaceHeight, 1, SharpDX.Direct3D9.Usage.RenderTarget, SharpDX.Direct3D9.Format.A8R8G8B8, SharpDX.Direct3D9.Pool.Default, ref sharedHandle);
                        _deviceResource.AddChildResource(sharedTexture);

                        var dx9Surface = sharedTexture.GetSurfaceLevel(0);
                        _deviceResource.AddChildResource(dx9Surface);

                        _dx9Surface = dx9Surface;
                    }
                }

                // The fields are assigned only after every resource was created, so the render
                // thread never sees a mix of old and new surfaces.
                _wpfImageRectangle = new Int32Rect(0, 0, surfaceWidth, surfaceHeight);
                _masterD2DRenderTarget = d2dRenderTarget;
                _renderTexture = renderTexture;
                _stagingTexture = stagingTexture;
                
                
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Only the first call does anything. It cancels the render thread, then disposes the
        /// device under _renderLock so this does not overlap a frame in progress, and detaches
        /// every handler that was attached.
        /// </summary>
        public void Dispose()
        {
            if (_disposed)
                return;

            _disposed = true;

            if (_settingsBase != null)
                _settingsBase.SettingChanged -= Settings_SettingChanged;

            _renderThreadCancellationTokenSource?.Cancel();

            lock (_renderLock)
            {
                _deviceResource.Dispose();
            }

            this.WpfImageControl.MouseDown -= WpfImageControl_MouseDown;
            this.WpfImageControl.MouseUp -= WpfImageControl_MouseUp;
            this.WpfImageControl.MouseEnter -= WpfImageControl_MouseEnter;
            this.WpfImageControl.MouseLeave -= WpfImageControl_MouseLeave;
            this.WpfImageControl.MouseMove -= WpfImageControl_MouseMove;
            this.WpfImageControl.MouseWheel -= WpfImageControl_MouseWheel;

            this._deviceResource.DeviceResourcesLost -= _deviceResource_DeviceResourcesLost;

            // Only unhooked when hooked: the finalizer thread has no dispatcher of its own.
            if (_renderEventHooked)
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                _renderEventHooked = false;
            }
            SystemEvents.DisplaySettingsChanging -= SystemEvents_DisplaySettingsChanging;
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            _renderThreadCancellationTokenSource?.Dispose();
        }

        /// <summary>
        /// Marks the surfaces for rebuild and frees them; the render thread recreates them on its
        /// next iteration.
        /// </summary>
        private void ReleaseChildResources()
        {
            _childResourcesValid = false;
            _deviceResource.DisposeChildResources();
        }

        #region Child Window Size Tracking

        /// <summary>
        /// A burst of size changes starts the debounce only once, so constant resizing cannot
        /// postpone the rebuild indefinitely.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            if (!_resizeSurfaceTimeoutStopwatch.IsRunning)
            {
                _resizeSurfaceTimeoutStopwatch.Restart();
            }

            WpfImageControl.InvalidateMeasure();
            InvalidateArrange();
        }

        #endregion

        #region Mouse event handling

        /// <summary>
        /// The handlers below forward each WPF mouse event as a MouseEvent of the matching type.
        /// </summary>
        private void WpfImageControl_MouseMove(object sender, MouseEventArgs e)
        {
            GenerateMouseEvent(MouseEvent.MouseEventType.Move, e);
        }

        private void WpfImageControl_MouseUp(object sender, MouseButtonEventArgs e)
        {
            GenerateMouseEvent(MouseEvent.MouseEventType.Up, e);
        }

        private void WpfImageControl_MouseLeave(object sender, MouseEventArgs e)
        {
            GenerateMouseEvent(MouseEvent.MouseEventType.Leave, e);
        }

        /// <summary>
        /// Hovering makes the control focusable and gives it focus, so keyboard input comes here.
        /// </summary>
        private void WpfImageControl_MouseEnter(object sender, MouseEventArgs e)
        {
            GenerateMouseEvent(MouseEvent.MouseEventType.Enter, e);
            Focusable = true;
            Focus();
        }

        private void WpfImageControl_MouseDown(object sender, MouseButtonEventArgs e)
        {
            GenerateMouseEvent(MouseEvent.MouseEventType.Down, e);
        }

        private void WpfImageControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            GenerateMouseEvent(MouseEvent.MouseEventType.Wheel, e);
        }

        /// <summary>
        /// Builds a MouseEvent: position relative to the Image control, wheel delta in Value (0 for
        /// other events), pressed buttons as a bit mask, and the Ctrl, Shift and left-Alt states.
        /// It queues the event for the render thread and marks the WPF event handled.
        /// </summary>
        private void GenerateMouseEvent(in MouseEvent.MouseEventType mouseEvent, in MouseEventArgs e)
        {
            var position = e.GetPosition(WpfImageControl);
            var meEvent = new MouseEvent
            {
                EventType = mouseEvent,
                Location = new RawVector2((float)position.X, (float)position.Y),
            };

            meEvent.Value = (e as MouseWheelEventArgs)?.Delta ?? 0;

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                meEvent.ButtonMask |= MouseEvent.ButtonMaskLeft;
            }
            if (e.RightButton == MouseButtonState.Pressed)
            {
                meEvent.ButtonMask |= MouseEvent.ButtonMaskRight;
            }
            if (e.MiddleButton == MouseButtonState.Pressed)
            {
                meEvent.ButtonMask |= MouseEvent.ButtonMaskMiddle;
            }

            meEvent.ModifierKeys.Control = Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
            meEvent.ModifierKeys.Shift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
            meEvent.ModifierKeys.Alt = Keyboard.IsKeyDown(Key.LeftAlt);

            _pendingMouseEvents.Enqueue(meEvent);

            e.Handled = true;
        }

        #endregion

        #region RenderTiming

        /// <summary>
        /// Running minimum, maximum and mean of samples in milliseconds. The first sample seeds all
        /// three; for example, 2, 4 and 9 give min 2, max 9 and average 5. With no samples, Avg is
        /// 0/0, which is NaN for floats.
        /// </summary>
        private sealed class RenderStats
        {            
            public RenderStats()
            {
            }

            private float _min;
            private float _max;

            private float _avgAcc;
            private int _avgCount;

            public float Min { get { return _min; } }
            public float Max { get { return _max; } }
            public float Avg { get { return _avgAcc /(float) _avgCount; } }

            public void Clear()
            {
                _min = 0.0f;
                _max = 0.0f;
                _avgAcc = 0;
                _avgCount = 0;
            }

            public void SubmitResult(float renderTime)
            {
                if (_avgCount == 0)
                {
                    _avgAcc = _max = _min = renderTime;
                    _avgCount = 1;
                    return;
                }
               
                _min = Math.Min(_min, renderTime);
                _max = Math.Max(_max, renderTime);
                _avgAcc += renderTime;
                _avgCount++;
            }
        }

        #endregion

        #region ViewModel        
        /// <summary>
        /// Registered with a null default; the change callback forwards each new value to the
        /// Layers setter.
        /// </summary>
        public static readonly DependencyProperty LayersProperty =
            DependencyProperty.Register(nameof(Layers), typeof(D2DLayerCollection), typeof(D2DLayeredControl), new FrameworkPropertyMetadata(null, OnLayersChanged));
        
        /// <summary>
        /// The getter returns the backing field, not GetValue, so it reflects the last value passed
        /// through the setter.
        /// </summary>
        public D2DLayerCollection Layers
        {
            get => _layerCollection;
            set
            {
                // Swapped under the view lock, so the render thread never switches collections
                // halfway through drawing or dispatch. A collection holding a ThermalImageLayer
                // has its device name added to the render thread's name.
                lock (_viewCollectionLock)
                {
                    _layerCollection = value;
                    if (_layerCollection != null)
                    {
                        var tic = _layerCollection.GetLayer<ThermalImageLayer>();
                        if (tic != null)
                        {
                            _renderThread.Name = "D2DLayeredControl: " + tic.DeviceName;
                        }
                    }
                }
            }
        }

        private static void OnLayersChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not D2DLayeredControl control)
                return;

            // A value that is not a D2DLayerCollection becomes null, which the render paths treat
            // as having no layers.
            control.Layers = e.NewValue as D2DLayerCollection;
        }

        /// <summary>
        /// Used as the DataContext; D3DOutputImage holds either the D3DImage or the
        /// WriteableBitmap, and setting it always raises PropertyChanged, even for the same value.
        /// </summary>
        private sealed class ViewModel : INotifyPropertyChanged
        {
            public ViewModel()
            {
            }

            private System.Windows.Media.ImageSource? _img;
            public System.Windows.Media.ImageSource? D3DOutputImage
            {
                get => _img;

                internal set
                {
                    _img = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(D3DOutputImage)));
                }
            }

            public event PropertyChangedEventHandler? PropertyChanged;
        }

        #endregion

        /// <summary>
        /// Returns the entry assembly's informational version only when it contains "beta" or
        /// "alpha", ignoring case; otherwise it returns an empty string.
        /// </summary>
        internal static string GetAssemblyVersion()
        {
            if (Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), false) is AssemblyInformationalVersionAttribute[] v && v.Length > 0)
            {
                if (v[0].InformationalVersion.ToLower().Contains("beta") || v[0].InformationalVersion.ToLower().Contains("alpha"))
                {
                    return v[0].InformationalVersion;
                }
            }

            return string.Empty;
        }
    }
}
