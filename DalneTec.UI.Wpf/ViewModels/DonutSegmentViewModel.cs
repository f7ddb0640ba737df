/*
 * Holds the data and brushes for one segment of a SciChart pie or donut chart, and exposes them
 * through IPieSegmentViewModel so the chart can bind to them. Each property wraps a backing field
 * and raises PropertyChanged through Prism's BindableBase when it is set.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.ViewModels;

// This implements the SegmentViewModel interface.

public class DonutSegmentViewModel : BindableBase, SciChart.Charting.Visuals.IPieSegmentViewModel
{
    /// <summary>
    /// Value and Percentage are stored independently, so setting one never updates the other.
    /// </summary>
    public double _Value;
    public double _Percentage;
    public bool _IsSelected;
    public string _Name;
    public Brush _Fill;
    public Brush _Stroke;

    public double _strokeThickness;
    public double StrokeThickness
    {
        get => _strokeThickness;
        set
        {
            // The notification is raised on every assignment, even when the new value equals the
            // old one.
            _strokeThickness = value;
            RaisePropertyChanged("StrokeThickness");
        }
    }

    public double Value
    {
        get => _Value;
        set
        {
            _Value = value;
            RaisePropertyChanged("Value");
        }
    }

    public double Percentage
    {
        get => _Percentage;
        set
        {
            _Percentage = value;
            RaisePropertyChanged("Percentage");
        }
    }

    public bool IsSelected
    {
        get => _IsSelected;
        set
        {
            _IsSelected = value;
            RaisePropertyChanged("IsSelected");
        }
    }

    public string Name
    {
        get => _Name;
        set
        {
            _Name = value;
            RaisePropertyChanged("Name");
        }
    }

    public Brush Fill
    {
        get => _Fill;
        set
        {
            _Fill = value;
            RaisePropertyChanged("Fill");
        }
    }

    public Brush Stroke
    {
        get => _Stroke;
        set
        {
            _Stroke = value;
            RaisePropertyChanged("Stroke");
        }
    }
}
