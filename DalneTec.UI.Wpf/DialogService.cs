using System;
using System.Windows;
using System.Windows.Controls;
using DalneTec.Common;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.Navigation;

namespace DalneTec.UI.Wpf;

public class DialogService<T> : IDialogService, IDisposable where T : RadWindow, new()
{
    private T _window;
    private ContentControl _owner;

    public DialogService() : this(Application.Current.MainWindow)
    {
    }

    public DialogService(ContentControl owner)
    {
        _owner = owner;
    }

    public bool? ShowDialog(object viewModel, params object[] args)
    {
        if (_window == null)
        {
            _window = new T()
            {
                Owner = _owner ?? Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
        }

        if (!_window.IsVisible)
        {
            _window.DataContext = viewModel;
            _window.ShowDialog();
            return _window.DialogResult;
        }

        return null;
    }
    
    /// <summary>
    /// Shows a dialog window each time the method is called. The old dialog window is disposed.
    /// </summary>
    public bool? ShowNewDialog()
    {
        var window = new T()
        {
            Owner = _owner ?? Application.Current.MainWindow,
            WindowStartupLocation = WindowStartupLocation.CenterOwner
        };

        window.ShowDialog();
        var result = window.DialogResult;
        (window as IDisposable)?.Dispose();
        return result;
    }
    
    /// <summary>
    /// Shows a dialog window each time the method is called. The old dialog window is disposed.
    /// </summary>
    public bool? ShowNewDialog(object viewModel)
    {
        var window = new T()
        {
            Owner = _owner ?? Application.Current.MainWindow,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            DataContext = viewModel
        };

        window.ShowDialog();
        var result = window.DialogResult;
        (window as IDisposable)?.Dispose();
        return result;
    }

    public bool? ShowDialog()
    {
        if (_window == null)
        {
            _window = new T()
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

    public void Show(object viewModel)
    {
        if (_window == null)
        {
            _window = new T()
            {
                Owner = _owner ?? Application.Current.MainWindow,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            RadWindowInteropHelper.SetShowInTaskbar(_window, true);
        }

        if (!_window.IsVisible)
        {
            _window.DataContext = viewModel;
            _window.Show();
        }
    }
    
    private bool _disposed = false;
    
    public void Dispose()
    {
        if (!_disposed)
        {
            _disposed = true;
            
            (_window as IDisposable)?.Dispose();
        }
    }
}
