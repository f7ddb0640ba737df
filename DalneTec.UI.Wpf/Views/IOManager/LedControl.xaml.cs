/*
 * LED-style user control that stores its border, on and off brushes and a checked state as
 * dependency properties, so markup can bind, style or animate them. This code-behind never
 * switches colours itself; it only holds the values for the XAML to use.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DalneTec.UI.Wpf.Views.IOManager;

/// <summary>
/// Interaction logic for LedControl.xaml
/// </summary>
public partial class LedControl : UserControl
{
    public LedControl()
    {
        InitializeComponent();        
    }

    /// <summary>
    /// The default DimGray brush is used until a local value, style or binding supplies another.
    /// </summary>
    public static readonly DependencyProperty BorderColourProperty =
        DependencyProperty.Register(nameof(BorderColour), typeof(Brush), typeof(LedControl),
            new PropertyMetadata(Brushes.DimGray));

    /// <summary>
    /// The CLR wrappers only call GetValue and SetValue; bindings write the dependency property
    /// directly, so logic added here would be skipped.
    /// </summary>
    public Brush BorderColour
    {
        get { return (Brush)GetValue(BorderColourProperty); }
        set { SetValue(BorderColourProperty, value); }
    }

    /// <summary>
    /// Green is the default lit brush.
    /// </summary>
    public static readonly DependencyProperty OnColourProperty =
        DependencyProperty.Register(nameof(OnColour), typeof(Brush), typeof(LedControl),
            new PropertyMetadata(Brushes.Green));

    public Brush OnColour
    {
        get { return (Brush)GetValue(OnColourProperty); }
        set { SetValue(OnColourProperty, value); }
    }

    /// <summary>
    /// White is the default unlit brush.
    /// </summary>
    public static readonly DependencyProperty OffColourProperty =
        DependencyProperty.Register(nameof(OffColour), typeof(Brush), typeof(LedControl),
            new PropertyMetadata(Brushes.White));

    public Brush OffColour
    {
        get { return (Brush)GetValue(OffColourProperty); }
        set { SetValue(OffColourProperty, value); }
    }

    // Using a DependencyProperty as the backing store for IsChecked.  This enables animation, styling, binding, etc...
    public static readonly DependencyProperty IsCheckedProperty =
        DependencyProperty.Register(nameof(IsChecked), typeof(bool), typeof(LedControl), new((false)));

    /// <summary>
    /// Defaults to false until it is set or bound.
    /// </summary>
    public bool IsChecked
    {
        get { return (bool)GetValue(IsCheckedProperty); }
        set { SetValue(IsCheckedProperty, value); }
    }
}
