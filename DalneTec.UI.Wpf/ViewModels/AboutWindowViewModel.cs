using Prism.Commands;
using Prism.Mvvm;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using DalneTec.Common;
using DalneTec.UI.Wpf.Resources;
using Microsoft.Win32;

namespace DalneTec.UI.Wpf.ViewModels
{
  internal class AboutWindowViewModel : BindableBase
  {
    /// <summary>
    /// File name looked for inside a per-language folder under the licences root.
    /// </summary>
    private const string LicencesFile = "Licenses.htm";

    private string _licensesRoot;
    private string _productName;
    private string _productVersion;
    private string _legalCopyright;

    public AboutWindowViewModel (string productName, string productVersion,
        string legalCopyright)
    {
      _productName = productName;
      _productVersion = productVersion;
      _legalCopyright = legalCopyright;
      SaveCommand = new DelegateCommand (Save);

      // Built once from the entry assembly's folder plus "Help" and the constructor's product
      // name, so later changes to ProductName do not move it.
      _licensesRoot = Path.Combine (
          Path.GetDirectoryName (Assembly.GetEntryAssembly().Location), "Help", productName
      );
    }

    /// <summary>
    /// Must be assigned before Save runs with a confirmed file dialog, because Save calls
    /// ShowNewDialog on it.
    /// </summary>
    public IDialogService ProgressWindowDialog { get; set; }

    public string ProductName
    {
      get { return _productName; }
      set
      {
        _productName = value;
        RaisePropertyChanged ("ProductName");
      }
    }

    public string ProductVersion
    {
      get { return _productVersion; }
      set
      {
        _productVersion = value;
        RaisePropertyChanged ("ProductVersion");
      }
    }

    public string LegalCopyright
    {
      get { return _legalCopyright; }
      set
      {
        _legalCopyright = value;
        RaisePropertyChanged ("LegalCopyright");
      }
    }
    public string LicencesPath
    {
      get
      {
        // Path is recomputed on each read from the current UI culture's two-letter code, for
        // example "de" for German, giving <root>\de\Licenses.htm.
        var fileName
            = Path.Combine (_licensesRoot,
            Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName,
            LicencesFile
        );
        if (File.Exists (fileName))
        {
          return fileName;
        }

        // Fallback for languages without their own file; this path is returned without checking
        // that it exists.
        return Path.Combine (_licensesRoot, "EN", LicencesFile);
      }
    }

    public ICommand SaveCommand { get; private set; }

    private void Save ()
    {
      var cs = new CancellationTokenSource();
      var progressReporter = new ProgressReporter();
      var progressVm = new ProgressReportingWindowViewModel (progressReporter, cs, false, true)
      {
        WindowTitle = StringResources.AboutWindow_LogFileTitle
      };

      progressVm.ProgressTitle = StringResources.AboutWindow_SavingLogFile;
      progressVm.IsIndeterminate = true;
      progressVm.CanCancel = false;

      SaveFileDialog fileDialog = new()
      {
        DefaultExt = ".zip",
        FileName = "AppExceptionLogs",
        InitialDirectory = Environment.GetFolderPath (Environment.SpecialFolder.MyDocuments),
        Filter = StringResources.ExceptionWindow_FileFilter
      };

      // Choosing cancel in the file dialog ends Save without starting any work or showing the
      // progress window.
      if (fileDialog.ShowDialog() == true)
      {
        // Use a new thread to avoid blocking the UI thread
        Task.Run (() =>
        {
          // The exception is caught and kept so the progress state below is updated whether or not
          // the zip succeeds.
          Exception error = null;
          try
          {
            ErrorLogService.CreateZipFile (fileDialog.FileName, null);
          }
          catch (Exception ex)
          {
            error = ex;
          }
          // Leaving indeterminate mode at 100 tells the progress window the work has ended.
          progressVm.IsIndeterminate = false;
          progressVm.Progress = 100;
          if (error != null)
          {
            System.Windows.MessageBox.Show (error.Message, StringResources.AboutWindow_LogFileTitle,
                System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
          }
        });

        // The task is already running when the dialog opens, so the zip may finish before the
        // window appears.
        ProgressWindowDialog.ShowNewDialog (progressVm);
      }
    }
  }
}
