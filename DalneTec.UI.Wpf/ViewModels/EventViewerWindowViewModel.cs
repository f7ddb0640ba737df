/*
 * Backs the event viewer window, showing the log entries held by a shared EventViewerService and
 * letting the user filter them by level, set the collection size, clear them or stop logging. The
 * entries, the selected level and the stop state all live in the service fetched from the service
 * locator, so this view model forwards to it and refreshes the view. Changing the level marks each
 * entry Visible or Collapsed and refreshes the collection view. Changing the show-last value
 * resizes both service collections.
 */
using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Resources;
using DalneTec.Processors;
using DalneTec.UI.Wpf.Themes;
using CommonServiceLocator;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels;

public class EventViewerWindowViewModel : MessageViewModel
{
    private readonly EventViewerService _eventViewerService;
    /// <summary>
    /// Starts at 200, so the first ShowLastValues option is selected at first.
    /// </summary>
    private int _selectedShowLastValue = 200;

    public ICommand ClearLogsCommand { get; private set; }
    public ICommand StopLogsCommand { get; private set; }

    public FixedSizedObservableCollection<ErrorLogEventModel> LogEntries => _eventViewerService.LogEntries;

    public List<Tuple<LogLevel, string>> LogLevels { get; private set; }

    public List<int> ShowLastValues { get; private set; }

    public LogLevel SelectedLogLevel
    {
        get => _eventViewerService.SelectedLogLevel;
        set
        {
            _eventViewerService.SelectedLogLevel = value;
            RaisePropertyChanged("SelectedLogLevel");
            FilterBasedOnSelection();
        }
    }

    public int SelectedShowLastValue
    {
        get => _selectedShowLastValue;
        set
        {
            _selectedShowLastValue = value;
            RaisePropertyChanged("SelectedShowLastValue");
            _eventViewerService.LogEntries.Size = value;
            // The temporary collection is resized as well, so both service collections share the
            // same Size.
            _eventViewerService.TempLogEntries.Size = value;
        }
    }

    public bool IsStopped
    {
        get => _eventViewerService.IsStopped;
        set
        {
            _eventViewerService.IsStopped = value;
            RaisePropertyChanged("IsStopped");
        }
    }

    /// <summary>
    /// A new brush is built from the theme colour on every read.
    /// </summary>
    public static Brush MainBorderBrush => new SolidColorBrush(ThemeController.MainBorderBrush);

    public EventViewerWindowViewModel()
    {
        InitialiseComboBoxes();

        ClearLogsCommand = new DelegateCommand(ClearLogs);
        StopLogsCommand = new DelegateCommand(StopLogs);

        _eventViewerService = ServiceLocator.Current.GetInstance<EventViewerService>();
    }

    private void ClearLogs()
    {
        _eventViewerService.ClearLogs(false);
    }

    private void StopLogs()
    {
        _eventViewerService.StopLogs();
    }

    private void FilterBasedOnSelection()
    {
        // Loops over a ToList snapshot, so the live collection can change while the entries are
        // updated.
        foreach (var obj in _eventViewerService.LogEntries.ToList())
        {
            // An entry matches when its Level text equals the enum name, so LogLevel.Error matches
            // "Error", and LogLevel.All matches every entry.
            if (obj.Level == SelectedLogLevel.ToString() || SelectedLogLevel == LogLevel.All)
            {
                obj.Visibility = Visibility.Visible;
            }
            else
            {
                obj.Visibility = Visibility.Collapsed;
            }
        }
        // Refreshing the default collection view makes bound lists re-evaluate the entries.
        CollectionViewSource.GetDefaultView(_eventViewerService.LogEntries).Refresh();
    }

    private void InitialiseComboBoxes()
    {
        this.LogLevels = new List<Tuple<LogLevel, string>>
        {
            new Tuple<LogLevel, string>(LogLevel.All, CommonStrings.LogType_All),
            new Tuple<LogLevel, string>(LogLevel.Error, CommonStrings.LogType_Error),
            new Tuple<LogLevel, string>(LogLevel.Fatal, CommonStrings.LogType_Fatal),
            new Tuple<LogLevel, string>(LogLevel.Warn, CommonStrings.LogType_Warn),
        };

        this.ShowLastValues = new List<int>
        {
            200,
            400,
            600,
            800,
            1000
        };
    }
}
