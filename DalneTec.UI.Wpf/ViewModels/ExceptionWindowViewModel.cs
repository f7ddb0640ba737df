/*
 * Shows an exception in a window and exposes its message, stack trace, inner exception and the
 * exception itself for binding. The constructor copies these values out of the given exception.
 * The save command lets the user write a zip archive for that exception through ErrorLogService.
 */
using DalneTec.Common;
using DalneTec.UI.Wpf.Resources;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Windows;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.ViewModels;

public class ExceptionWindowViewModel : BindableBase
{
    private string _message;
    private string _stackTrace;
    private Exception _innerException;
    private Exception _currentException;
    private bool? _dialogResult;

    public string Message
    {
        get => _message;
        set { _message = value; RaisePropertyChanged("Message"); }
    }

    public string StackTrace
    {
        get => _stackTrace;
        set { _stackTrace = value; RaisePropertyChanged("StackTrace"); }
    }

    public Exception InnerException
    {
        get => _innerException;
        set { _innerException = value; RaisePropertyChanged("InnerException"); }
    }

    public Exception CurrentException
    {
        get => _currentException;
        set { _currentException = value; RaisePropertyChanged("CurrentException"); }
    }

    public bool? DialogResult
    {
        get => _dialogResult;
        set { _dialogResult = value; RaisePropertyChanged("DialogResult"); }
    }

    public ExceptionWindowViewModel(Exception exception)
    {
        // The backing fields are set directly, so no change notifications fire during
        // construction.
        _currentException = exception;
        _message = exception.Message;
        _stackTrace = exception.StackTrace;
        _innerException = exception.InnerException;

        SaveCommand = new DelegateCommand(Save);
    }

    public ICommand SaveCommand { get; private set; }

    private void Save()
    {
        // The dialog suggests ExceptionLogs.zip in the user's Documents folder.
        var dlg = new Microsoft.Win32.SaveFileDialog
        {
            DefaultExt = ".zip",
            FileName = "ExceptionLogs",
            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            Filter = StringResources.ExceptionWindow_FileFilter
        };
        var result = dlg.ShowDialog();

        // ShowDialog returns a nullable bool. The archive is written only on an explicit true,
        // when the user confirms a name, so cancelling does nothing.
        if (result == true)
        {
            ErrorLogService.CreateZipFile(dlg.FileName, _currentException);
        }
    }
}
