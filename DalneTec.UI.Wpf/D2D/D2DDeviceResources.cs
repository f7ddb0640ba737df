using SharpDX;
using SharpDX.Direct2D1;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;
using SharpDX.DXGI;
using SharpDX.WIC;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Interop;
using System.Windows.Threading;
using Device = SharpDX.Direct3D9.Device;
using Direct3D = SharpDX.Direct3D9.Direct3D;
using Direct3DEx = SharpDX.Direct3D9.Direct3DEx;
using Point = System.Windows.Point;
using D2D1Factory = SharpDX.Direct2D1.Factory;
using WICFactory = SharpDX.WIC.ImagingFactory;
using WICBitmap = SharpDX.WIC.Bitmap;
using D2D1Bitmap = SharpDX.Direct2D1.Bitmap;
using DXGIDevice = SharpDX.DXGI.Device;
using SharpDX.Direct3D9;
using SharpDX.Direct3D11;
using Size2 = SharpDX.Size2;
using DeviceContextOptions = SharpDX.Direct2D1.DeviceContextOptions;
using Rectangle = System.Drawing.Rectangle;

namespace DalneTec.UI.Wpf.D2D
{
    /// <summary>
    /// Owns the Direct3D 9, Direct3D 11 and Direct2D objects for one host control. Creation
    /// advances one state per PerformDeviceInitStep call, and everything created is pushed on a
    /// stack so it can be disposed in reverse order.
    /// </summary>
    internal class D2DDeviceResources : IDisposable
    {
        /// <summary>
        /// This is the device resources "host".  All resources created here are 
        /// tied to the hosting object's lifetime, and they cannot exceed 
        /// </summary>
        public D2DDeviceResources(Control hostControl) 
        {
            _hostControl = hostControl;
        }

        /// <summary>
        /// Perform one actions toward initializing the device.  Since parts of device creation now
        /// uses an explicit dispatcher invocations, this function is broken up into steps which are
        /// each given the opportunity to execute before yielding to the event queue for responsive
        /// ness
        /// </summary>
        public void PerformDeviceInitStep()
        {
            // After Dispose the state is forced to Invalid so a caller polling DeviceResourceState
            // never sees Ready again.
            if (_disposed)
            {
                _resourceState = ResourceStates.Invalid;
                return;
            }

            try
            {
                // Device creation must happen on the application dispatcher thread. A call from
                // any other thread blocks in Invoke until the step finishes there.
                if (Dispatcher.FromThread(Thread.CurrentThread) == Application.Current.Dispatcher)
                    PerformInitStepTask();
                else
                    Application.Current.Dispatcher.Invoke(PerformInitStepTask);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Event that indicates a current set of resources has probably be lost and is unusable
        /// but not necessarily disposed when called.  It is up to the hosted resource listener to
        /// dispose of the resources created up to the point is has been invoked
        /// </summary>
        public event DeviceResourcesLostDelegate DeviceResourcesLost;

        /// <summary>
        /// Represents device resource state and can be consulted to determine when it is appropriate
        /// to query for device resources
        /// </summary>
        public ResourceStates DeviceResourceState { get { return _resourceState; } }

        /// <summary>
        /// This release event informs the host that resources may have been created but should be
        /// reset and hosted object informed the resources will need to be recreated
        /// </summary>
        public void ReleaseDeviceNow()
        {
            _resourceState = ResourceStates.Invalid;
            // Listeners are told only when something was actually created. The event fires before
            // disposal so they can still release child resources that reference the devices.
            if(_disposableResources.Count > 0 || _disposableChildResources.Count > 0)
                DeviceResourcesLost?.Invoke(this);
            CheckDisposeResources();
        }

        /// <summary>
        /// Resource consumers should list the resources they have created and know about by 
        /// calling this function.  It is then legal to pop these resources off the instance stack
        /// in response to the DeviceResourcesLost event;
        /// </summary>
        /// <param name="disposable"></param>
        public void AddChildResource(IDisposable disposable)
        {
            _disposableChildResources.Push(disposable);
        }

        /// <summary>
        /// Whenever potential devices resouces may have be changed, they should be released,
        /// however, the source is not disposed so it is still referenceable, except resources 
        /// attached with AddChildResource
        /// </summary>
        public void DisposeChildResources()
        {
            // TryPop can fail if another thread empties the stack between Count and TryPop, so the
            // loop checks Count again rather than assuming the pop succeeded.
            while (_disposableChildResources.Count > 0)
            {
                if (_disposableChildResources.TryPop(out var disposable))
                    disposable.Dispose();
            }
        }

        /// <summary>
        /// Public interface client should listen for "DeviceResourcesLost" event
        /// </summary>
        public DeviceEx D3D9Device
        {
            get
            {
                return _dx9Device;
            }
        }

        /// <summary>
        /// Public interface client should listen for "DeviceResourcesLost" event
        /// </summary>
        public SharpDX.Direct3D11.Device D3d11Device
        {
            get
            {
                return _dx11Device;
            }
        }

        /// <summary>
        /// Public interface client should listen for "DeviceResourcesLost" event
        /// </summary>        
        public SharpDX.Direct2D1.DeviceContext D2DDeviceContext
        {
            get
            {
                return _d2dDeviceContext;
            }
        }

        /// <summary>
        /// Check if the existing resources should still be good, otherwise a release
        /// event should be generated to clean them
        /// </summary>
        /// <returns></returns>
        public bool CheckDeviceValidity()
        {
            // Any state other than Ready means initialisation is still in progress, so a false
            // result here does not trigger a release.
            if (_resourceState != ResourceStates.Ready)
                // resources are not yet available
                return false;

            if (_dx9Device == null)
                // resources are not yet available
                return false;

            if (_dx11Device == null)
                // resources are not yet available
                return false;

            // A failed cooperative level (for example a lost or hung Direct3D 9 device) or a
            // removed Direct3D 11 device releases everything. The next init step then starts again
            // from Invalid.
            if (_dx9Device.TestCooperativeLevel().Failure)
            {
                ReleaseDeviceNow();
                return false;
            }

            if (_dx11Device.DeviceRemovedReason.Failure)
            {
                ReleaseDeviceNow();
                return false;
            }

            return true;
        }

        #region Private Interface

        /// <summary>
        /// Values are ordered on purpose: PerformInitStepTask advances with ++, so a new stage must
        /// be inserted in execution order before Ready.
        /// </summary>
        public enum ResourceStates
        {
            Invalid,            // needs to get resources
            GetWindowHandle,    
            GetDevices,         
            Ready               // resources successfully acquired done
        }
        const bool ShowDebugStats = false;
        static readonly HashSet<D2DDeviceResources> _instances = new();

        /// <summary>
        /// Allows graceful resource termination on unexpected exit
        /// </summary>
        static D2DDeviceResources()
        {
            try
            {
                // Finalizers release any COM objects that were never disposed, as a backstop to
                // the explicit disposal below.
                SharpDX.Configuration.EnableObjectTracking = false;
                SharpDX.Configuration.EnableReleaseOnFinalizer = true;

                // Unhandled exceptions are hooked as well as normal exit, so device objects are
                // released even when the process is going down on an error.
                AppDomain.CurrentDomain.ProcessExit += ReleaseDxContext;
                AppDomain.CurrentDomain.UnhandledException += ReleaseDxContext;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create DirectX context:  " + ex.Message);
            }
        }

        /// <summary>
        /// Disposes the remaining instances on process exit or on an unhandled exception
        /// </summary>
        static private void ReleaseDxContext(object? sender, EventArgs e)
        {
            try
            {
                // Dispose removes the instance from the set, so taking First() each time shrinks
                // the set until it is empty.
                while (_instances.Count > 0)
                    _instances.First().Dispose();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Based on the desired stage, obtain the resource and transition to the next stage
        /// or just exit if fails; once fail the control should delay trying to create these again
        /// </summary>
        private void PerformInitStepTask()
        {
            var success = false;
            switch (_resourceState)
            {
                case ResourceStates.Invalid:
                    success = CheckDisposeResources();
                    break;
                case ResourceStates.GetWindowHandle:
                    success = GetWindowHandle();
                    break;
                case ResourceStates.GetDevices:
                    success = GetDevices();
                   break;
                case ResourceStates.Ready:
                    break;
                default:
                    break;
            }

            // Every successful step moves one stage forward, for example Invalid to
            // GetWindowHandle to GetDevices to Ready. Any failure drops back to Invalid, so the
            // next call disposes partial objects before retrying.
            if (_resourceState != ResourceStates.Ready)
            {
                if (success)
                    _resourceState++;
                else
                    _resourceState = ResourceStates.Invalid;
            }
        }

        private bool GetWindowHandle()
        {
            try
            {
                var window = Window.GetWindow(_hostControl);
                if (window == null)
                    return false;

                var hwnd = new WindowInteropHelper(window);
                _windowHandle = hwnd.Handle;
                // A window that has not been shown yet has a zero handle. The step fails and is
                // retried on a later call.
                if (hwnd.Handle == IntPtr.Zero)
                    return false;
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates underling resources
        /// </summary>
        private bool GetDevices()
        {
            try
            {
                var windowHandle = _windowHandle;
                if (windowHandle == IntPtr.Zero)
                    return false;

                // Everything pushed from here on is disposed by CheckDisposeResources, including
                // objects left over from a failed attempt.
                var d3d9 = new Direct3DEx();
                _disposableResources.Push(d3d9);

                var direct3DEx = d3d9;
                if (direct3DEx == null)
                    return false;

                var presParams = new SharpDX.Direct3D9.PresentParameters
                {
                    Windowed = true,
                    SwapEffect = SharpDX.Direct3D9.SwapEffect.Discard, //  DX9 supports Discard mode, so double buffering isn't needed
                    DeviceWindowHandle = windowHandle,
                    PresentationInterval = PresentInterval.Default,
                };

                var factory = new SharpDX.DXGI.Factory1();

                try
                {
                    // Adapter indices are tried in order, at most ten. The same index i is used
                    // for the DXGI adapter and the Direct3D 9 adapter, so both APIs are assumed to
                    // enumerate adapters identically.
                    for (int i = 0; i < 10; i++)
                    {
                        Adapter? adapter;

                        try
                        {
                            // GetAdapter throws once the index passes the last adapter, and that
                            // ends the search.
                            adapter = factory.GetAdapter(i);
                            _disposableResources.Push(adapter);
                        }
                        catch
                        {
                            break;
                        }

                        if (adapter == null)
                            break;

                        // Adapters with no monitor attached are skipped.
                        if (d3d9.GetAdapterMonitor(i) == IntPtr.Zero)
                        {
                            adapter.Dispose();  // this adapter does not have the desired output
                            continue;
                        }

                        var desc = adapter.Description;
                        // FpuPreserve keeps Direct3D 9 from changing the floating-point precision
                        // that managed code relies on. Multithreaded permits calls from more than
                        // one thread.
                        var flags = CreateFlags.Multithreaded |
                                    CreateFlags.FpuPreserve;

                        try
                        {
                            if ((d3d9.GetDeviceCaps(i, DeviceType.Hardware).DeviceCaps & DeviceCaps.HWTransformAndLight) == 0)
                                flags |= CreateFlags.SoftwareVertexProcessing;
                            else
                                flags |= CreateFlags.HardwareVertexProcessing;

                            // create DX9 handle to initialize resources that control
                            var dx9Device = new DeviceEx(direct3DEx, i, DeviceType.Hardware, IntPtr.Zero, flags, presParams);
                            _disposableResources.Push(dx9Device);
                            _dx9Device = dx9Device;

                            // create DX11 handle to support new D2D1 flags 
                            var dx11Device = new SharpDX.Direct3D11.Device(adapter, SharpDX.Direct3D11.DeviceCreationFlags.BgraSupport);
                            _disposableResources.Push(dx11Device);

                            var dxgiDevice = dx11Device.QueryInterface<DXGIDevice>();
                            _disposableResources.Push(dxgiDevice);

                            var d2d = new SharpDX.Direct2D1.Device(dxgiDevice);
                            _disposableResources.Push(d2d);

                            var deviceContext = new SharpDX.Direct2D1.DeviceContext(d2d, DeviceContextOptions.EnableMultithreadedOptimizations);
                            _disposableResources.Push(deviceContext);
                            _d2dDeviceContext = deviceContext;

                            _dx11Device = dx11Device;
                            _dx9Device = dx9Device;
                            return true;
                        }
                        catch
                        {
                            // A creation failure on the first adapter with a monitor ends the
                            // attempt rather than trying the next adapter. Objects already pushed
                            // stay on the stack until the Invalid step disposes them.
                            return false;
                        }
                    }
                }
                finally
                {
                    factory?.Dispose();
                }

            }
            catch
            {
                return false;
            }

            return false;
        }

        /// <summary>
        /// Check if the underlying resources no longer exist and destroy the graphics if needed
        /// </summary>
        private bool CheckDisposeResources()
        {
            // Child resources are disposed first because they depend on the devices beneath them.
            DisposeChildResources();

            while (_disposableResources.Count > 0)
            {
                if (_disposableResources.TryPop(out var disposable))
                    disposable.Dispose();
            }

            // Fields are cleared so the properties never hand out disposed objects.
            _d2dDeviceContext = null;
            _dx11Device = null;
            _dx9Device = null;

            // Disposal cannot fail here, so the Invalid step always advances to GetWindowHandle.
            return true;
        }

        /// <summary>
        /// Returns the most recently pushed resource of type T, because stack enumeration runs from
        /// the top.
        /// </summary>
        private bool GetResource<T>(out T resource) where T : class
        {
            foreach (IDisposable element in _disposableResources)
            {
                if (element is T)
                {
                    resource = (T)element;
                    return true;
                }
            }

            resource = null!;
            return false;
        }

        public void Dispose()
        {
            if (_disposed)
                return;

            // The flag is set before cleanup so re-entrant or repeated calls return immediately.
            _disposed = true;

            CheckDisposeResources();

            lock (_instances)
                _instances.Remove(this);
        }

        /// <summary>
        /// When the client receives this event, they are expected to dispose their resources, including
        /// all child resources.  They might also take this opportunity to allow the draw function to be
        /// called by the layer manager.  After layers are handled they will be notified that they have 
        /// the opportunity to recreate device resources - self dependant of owned by the child assets 
        /// awarenss of the device context reset 
        /// </summary>
        public delegate void DeviceResourcesLostDelegate(D2DDeviceResources resourcesHolder);

        #region Members

        D2DDeviceResources.ResourceStates _resourceState = ResourceStates.Invalid;
        readonly Control _hostControl;
        bool _disposed = false;
        readonly ConcurrentStack<IDisposable> _disposableResources = new ConcurrentStack<IDisposable>();
        readonly ConcurrentStack<IDisposable> _disposableChildResources = new ConcurrentStack<IDisposable>();
        nint _windowHandle = IntPtr.Zero;

        DeviceEx? _dx9Device = null;

        SharpDX.Direct3D11.Device? _dx11Device = null;    

        SharpDX.Direct2D1.DeviceContext? _d2dDeviceContext = null;

        #endregion

        #endregion
    }
}
