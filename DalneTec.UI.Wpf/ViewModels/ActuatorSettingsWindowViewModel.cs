using System;
using DalneTec.Common;
using DalneTec.UI.Wpf.DisplaySettings;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels
{
  /// <summary>
  /// View Model of Temperature Position settings window
  /// </summary>
  public class ActuatorSettingsWindowViewModel : BindableBase
  {
    #region Fields
    private bool _autoScaleX;
    /// <summary>
    /// Axis limits are whole numbers here, but the chart uses them as doubles.
    /// </summary>
    private int _minX;
    private int _maxX;
    private string _minLabel;
    private string _maxLabel;
    private bool _invertX;
    private bool _autoScaleY;
    private int _minY;
    private int _maxY;
    /// <summary>
    /// Sets how many ring slots the actuator chart keeps; the chart trims older scans down to this
    /// count.
    /// </summary>
    private int _scanDisplayCount;
    private bool _showLegend;
    #endregion

    /// <summary>
    /// Creates a new <see cref="ActuatorSettingsWindowViewModel"/>
    /// </summary>
    public ActuatorSettingsWindowViewModel()
    {
    }

    /// <summary>
    /// Gets or sets whether X axis is automatically scaled
    /// </summary>
    public bool AutoScaleX
    {
      get
      {
        return _autoScaleX;
      }
      set
      {
        _autoScaleX = value;
        RaisePropertyChanged("AutoScaleX");
      }
    }

    /// <summary>
    /// Gets or sets minimum X axis
    /// </summary>
    public int MinX
    {
      get
      {
        return _minX;
      }
      set
      {
        _minX = value;
        RaisePropertyChanged("MinX");
      }
    }

    /// <summary>
    /// Gets or sets maximum X axis
    /// </summary>
    public int MaxX
    {
      get
      {
        return _maxX;
      }
      set
      {
        _maxX = value;
        RaisePropertyChanged("MaxX");
      }
    }

    /// <summary>
    /// Gets or sets X axis minimum label
    /// </summary>
    public String MinLabel
    {
      get
      {
        return _minLabel;
      }
      set
      {
        _minLabel = value;
        RaisePropertyChanged("MinLabel");
      }
    }

    /// <summary>
    /// Gets or sets X axis maximum label
    /// </summary>
    public String MaxLabel
    {
      get
      {
        return _maxLabel;
      }
      set
      {
        _maxLabel = value;
        RaisePropertyChanged("MaxLabel");
      }
    }

    /// <summary>
    /// Gets or sets whether to invert the X axis
    /// </summary>
    public bool InvertX
    {
      get
      {
        return _invertX;
      }
      set
      {
        _invertX = value;
        RaisePropertyChanged("InvertX");
      }
    }

    /// <summary>
    /// Gets or sets whether Y axis is automatically scaled
    /// </summary>
    public bool AutoScaleY
    {
      get
      {
        return _autoScaleY;
      }
      set
      {
        _autoScaleY = value;
        RaisePropertyChanged("AutoScaleY");
      }
    }

    /// <summary>
    /// Gets or sets minimum Y axis
    /// </summary>
    public int MinY
    {
      get
      {
        return _minY;
      }
      set
      {
        _minY = value;
        RaisePropertyChanged("MinY");
      }
    }

    /// <summary>
    /// Gets or sets maximum Y axis
    /// </summary>
    public int MaxY
    {
      get
      {
        return _maxY;
      }
      set
      {
        _maxY = value;
        RaisePropertyChanged("MaxY");
      }
    }

    /// <summary>
    /// Gets or sets the number of results to retain for display;
    /// this is a fixed-length FIFO buffer
    /// </summary>
    public int ScanDisplayCount
    {
      get
      {
        return _scanDisplayCount;
      }
      set
      {
        _scanDisplayCount = value;
        RaisePropertyChanged("ScanDisplayCount");
      }
    }

    /// <summary>
    /// Gets or sets whether to show the legend
    /// </summary>
    public bool ShowLegend
    {
      get
      {
        return _showLegend;
      }
      set
      {
        _showLegend = value;
        RaisePropertyChanged("ShowLegend");
      }
    }

    /// <summary>
    /// Updates settings from the given settings object
    /// </summary>
    /// <param name="settings">Settings object to extract settings from</param>
    internal void UpdateFromSettings(ActuatorControlSettings settings)
    {
      // Copies every field so the dialog opens showing the saved settings.
      AutoScaleX = settings.AutoScaleX;
      MinX = settings.MinX;
      MaxX = settings.MaxX;
      MinLabel = settings.MinLabel;
      MaxLabel = settings.MaxLabel;
      InvertX = settings.InvertX;
      AutoScaleY = settings.AutoScaleY;
      MinY = settings.MinY;
      MaxY = settings.MaxY;
      ScanDisplayCount = settings.ScanDisplayCount;
      ShowLegend = settings.ShowLegend;
    }

    /// <summary>
    /// Generates a new settings object from the current UI state
    /// </summary>
    /// <returns>New settings object with current values</returns>
    internal ActuatorControlSettings ReadAsSettings()
    {
      // Builds a new settings object; the caller keeps it only if the dialog was accepted.
      return new ActuatorControlSettings(
        AutoScaleX, MinX, MaxX, MinLabel, MaxLabel, InvertX,
        AutoScaleY, MinY, MaxY, ScanDisplayCount, ShowLegend
      );
    }
  }
}
