using System;
using System.Windows.Input;
using Prism.Commands;
using Prism.Mvvm;

namespace DalneTec.UI.Wpf.ViewModels;

/// <summary>
/// A view model class that manages a group of Isotherm color selections.
/// </summary>
public class IsothermColorGroup : BindableBase
{
    private bool _isEnabled;
    private bool _isIsothermPaletteEnabled;
    private System.Windows.Media.Color _color;
    private int _colorMin;
    private int _colorMax;
    private bool _showColorSelection;

    public IsothermColorGroup()
    {
        GroupUpCommand = new DelegateCommand(GroupUp);
        GroupDownCommand = new DelegateCommand(GroupDown);
    }

    /// <summary>
    /// Indicates the isotherm group has changed
    /// </summary>
    public event EventHandler IsothermGroupChanged;

    /// <summary>
    /// Command to move the group up by one
    /// </summary>
    public ICommand GroupUpCommand { get; private set; }

    /// <summary>
    /// Command to move the group down by one
    /// </summary>
    public ICommand GroupDownCommand { get; private set; }

    /// <summary>
    /// Sets the values of this group.
    /// </summary>
    /// <param name="isEnabled">IsEnabled state of group</param>
    /// <param name="color">Isotherm color</param>
    /// <param name="min">Isotherm color min value</param>
    /// <param name="max">Isotherm color max value</param>
    internal void SetGroup(bool isEnabled, System.Windows.Media.Color color, int min, int max)
    {
        // Writes the fields directly so that loading values fires no IsothermGroupChanged event,
        // only property notifications.
        _isEnabled = isEnabled;
        _color = color;
        _colorMin = min;
        _colorMax = max;
        // Loading a group always marks it enabled for the isotherm palette, and a notification is
        // raised for that property here.
        _isIsothermPaletteEnabled = true;
        RaisePropertyChanged("IsIsothermPaletteEnabled");
        RaisePropertyChanged("IsEnabled");
        RaisePropertyChanged("Color");
        RaisePropertyChanged("ColorMin");
        RaisePropertyChanged("ColorMax");
    }

    /// <summary>
    /// Is this group enabled
    /// </summary>
    public bool IsEnabled
    {
        get { return _isEnabled; }
        set
        {
            _isEnabled = value;
            RaisePropertyChanged("IsEnabled");
            OnGroupChanged();
        }
    }

    /// <summary>
    /// Is this group enabled during the isotherm palette
    /// </summary>
    public bool IsIsothermPaletteEnabled
    {
        get { return _isIsothermPaletteEnabled; }
        set
        {
            _isIsothermPaletteEnabled = value;
            RaisePropertyChanged("IsIsothermPaletteEnabled");
            OnGroupChanged();
        }
    }

    /// <summary>
    /// Gets or sets the color
    /// </summary>
    public System.Windows.Media.Color Color
    {
        get { return _color; }
        set
        {
            _color = value;
            // Picking a colour closes the custom colour selector.
            ShowColorSelection = false;
            RaisePropertyChanged("Color");
            OnGroupChanged();
        }
    }

    /// <summary>
    ///  Gets or sets the isotherm color min value
    /// </summary>
    public int ColorMin
    {
        get { return _colorMin; }
        set
        {
            // ColorMin and ColorMax are not checked against each other, so min can end up above
            // max.
            _colorMin = value;
            RaisePropertyChanged("ColorMin");
            OnGroupChanged();
        }
    }

    /// <summary>
    ///  Gets or sets the isotherm color max value
    /// </summary>
    public int ColorMax
    {
        get { return _colorMax; }
        set
        {
            _colorMax = value;
            RaisePropertyChanged("ColorMax");
            OnGroupChanged();
        }
    }

    /// <summary>
    /// Should the custom color select show
    /// </summary>
    public bool ShowColorSelection
    {
        get { return _showColorSelection; }
        set
        {
            _showColorSelection = value;
            RaisePropertyChanged("ShowColorSelection");
        }
    }

    /// <summary>
    /// Move the group up one
    /// </summary>
    internal void GroupUp()
    {
        // Disabled bands are left where they are when the bands are shifted together.
        if (IsEnabled)
        {
            // Moves both bounds by one so the band keeps its width, for example 20..30 becomes
            // 21..31. There is no upper or lower limit.
            _colorMax++;
            _colorMin++;
            RaisePropertyChanged("ColorMax");
            RaisePropertyChanged("ColorMin");
            OnGroupChanged();
        }
    }

    /// <summary>
    /// Move the group down one
    /// </summary>
    internal void GroupDown()
    {
        if (IsEnabled)
        {
            _colorMax--;
            _colorMin--;
            RaisePropertyChanged("ColorMax");
            RaisePropertyChanged("ColorMin");
            OnGroupChanged();
        }
    }

    private void OnGroupChanged()
    {
        IsothermGroupChanged?.Invoke(this, new System.EventArgs());
    }
}
