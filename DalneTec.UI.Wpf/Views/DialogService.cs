/*
 * Opens RadWindow subclasses of type T, owned by a given control or else the application's main
 * window and centred on that owner. ShowDialog and Show reuse one lazily created window, binding a
 * view model only while that window is hidden. ShowNewDialog builds a fresh window per call and
 * disposes it afterwards if it is IDisposable. Modal calls block until the window closes and
 * return its DialogResult; Dispose releases only the reused window.
 */
using System;
using DalneTec.DALTATO.Common;
using System.Windows.Controls;
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;

namespace DalneTec.UI.Wpf.Views
{
    public class DialogService<T> : IDialogService, DalneTec.Common.IDialogService, IDisposable where T : RadWindow, new()
    {
        /// <summary>
        /// Created by the first ShowDialog or Show call and kept for later calls, so the same
        /// window instance is shown each time.
        /// </summary>
        private T _window;
        /// <summary>
        /// May be null; each window creation then falls back to Application.Current.MainWindow as
        /// it is at that moment.
        /// </summary>
        private ContentControl _owner;
        private bool _disposed;

        /// <summary>
        /// Captures the main window at construction, which is null if none is set yet; the show
        /// methods then fall back to the main window at show time.
        /// </summary>
        public DialogService() : this(Application.Current.MainWindow) { }

        public DialogService(ContentControl owner)
        {
            _owner = owner;
        }

        /// <summary>
        /// If the reused window is already visible, returns null without rebinding or reopening it.
        /// Otherwise it binds the view model, blocks until the window closes and returns its
        /// DialogResult.
        /// </summary>
        public bool? ShowDialog(object viewModel, params object[] args)
        {
            // Owner and startup location are fixed here, so the window keeps them for every later
            // ShowDialog or Show call.
            if (_window == null)
            {
                _window = new T
                {
                    Owner = _owner ?? Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
            }

            if (!_window.IsVisible)
            {
                // Assigned before showing, so the window's bindings and its Loaded handlers
                // already see the view model.
                _window.DataContext = viewModel;
                _window.ShowDialog();
                return _window.DialogResult;
            }

            return null;
        }

        /// <summary>
        /// Each call gets a fresh window with no data context, so nothing carries over between
        /// calls and the reused window is untouched.
        /// </summary>
        public bool? ShowNewDialog()
        {
            T window = new T
            {
                Owner = _owner ?? Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };

            window.ShowDialog();

            bool? result = window.DialogResult;
            // DialogResult is read before disposal; window types that do not implement IDisposable
            // are not disposed.
            var disposable = window as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Same as the parameterless ShowNewDialog, but the view model is set in the initializer,
        /// before the window is shown.
        /// </summary>
        public bool? ShowNewDialog(object viewModel)
        {
            T window = new T
            {
                Owner = _owner ?? Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                DataContext = viewModel
            };

            window.ShowDialog();

            bool? result = window.DialogResult;
            var disposable = window as IDisposable;
            if (disposable != null)
            {
                disposable.Dispose();
            }

            return result;
        }

        /// <summary>
        /// Shares the reused window with the other ShowDialog and with Show, and keeps whatever
        /// data context an earlier call left on it.
        /// </summary>
        public bool? ShowDialog()
        {
            if (_window == null)
            {
                _window = new T
                {
                    Owner = _owner ?? Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
            }

            if (!_window.IsVisible)
            {
                _window.ShowDialog();
               
                return _window.DialogResult;
            }

            return null;
        }

        /// <summary>
        /// Non-modal. The view model is bound each time the window is shown; a call while it is
        /// open keeps the shown view model.
        /// </summary>
        public void Show(object viewModel)
        {
            if (_window == null)
            {
                _window = new T
                {
                    Owner = _owner ?? Application.Current.MainWindow,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                // Only a window created here is put in the taskbar; if ShowDialog created the
                // window first, this line never runs for it.
                RadWindowInteropHelper.SetShowInTaskbar(_window, true);
            }

            if (!_window.IsVisible)
            {
                _window.DataContext = viewModel;
                // Returns at once without waiting for the window to close.
                _window.Show();
            }
        }

        /// <summary>
        /// The flag makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;

                var disposable = _window as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                    disposable = null;
                }
            }
        }
    }
}
