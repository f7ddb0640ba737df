/*
 * Edits wedge detection zones in a Telerik window whose per-zone rows are created in code. The
 * constructor gives a new view model the BuildZoneUI method as a callback and makes it the data
 * context, so zone rows are built whenever the view model invokes it with a zone count. Each build
 * drops the old zone controls, recreates the grid rows and binds one control per column to the
 * view model's indexed per-zone collections. Colour choices are also copied back by a handler that
 * reads the zone index from each picker's Tag.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Label = System.Windows.Controls.Label;
using DalneTec.UI.Wpf.ViewModels.WedgeDetection;

namespace DalneTec.UI.Wpf.Views.WedgeDetection;

/// <summary>
/// Interaction logic for WedgeAndZonesConfigurationWindow.xaml
/// </summary>
public partial class WedgeAndZonesConfigurationWindow : RadWindow
{
    private WedgeAndZonesConfigurationViewModel _viewModel;

    public WedgeAndZonesConfigurationWindow()
    {
        InitializeComponent();
        _viewModel = new(BuildZoneUI);
        DataContext = _viewModel;
    }

    /// <summary>
    /// Dynamically creates all the controls necessary to configure the zones.
    /// </summary>
    /// <param name="numberOfZones">Number of configurable zones</param>
    public void BuildZoneUI(int numberOfZones)
    {
        // Grid rows 0 to 2 hold header content; zone n goes in row n + 3.
        const int startRow = 3;

        // Remove any existing content.
        for (int i = Grd.Children.Count - 1; i >= 0; i--)
        {
            // Walking from the end keeps the remaining indices valid while removing; children
            // above startRow are kept, so only earlier zone controls go.
            UIElement child = Grd.Children[i];
            if (Grid.GetRow(child) >= startRow)
                Grd.Children.RemoveAt(i);
        }

        GridLengthConverter gridLengthConverter = new GridLengthConverter();

        // Clear and resize a few items
        Grd.RowDefinitions.Clear();

        // The three header rows are recreated first so the zone rows added below start at index 3.
        RowDefinition row = new RowDefinition { Height = (GridLength)gridLengthConverter.ConvertFrom("*")! };
        Grd.RowDefinitions.Add(row);
        row = new RowDefinition { Height = (GridLength)gridLengthConverter.ConvertFrom("*")! };
        Grd.RowDefinitions.Add(row);
        row = new RowDefinition { Height = (GridLength)gridLengthConverter.ConvertFrom("*")! };
        Grd.RowDefinitions.Add(row);


        for (int zone = 0; zone < numberOfZones; zone++)
        {
            // Zone label
            row = new RowDefinition { Height = (GridLength)gridLengthConverter.ConvertFrom("*")! };
            Grd.RowDefinitions.Add(row);

            // Zone numbering starts at 0, so the first row is labelled "0.".
            Label label = new() { Content = zone + "." };
            Grid.SetRow(label, zone + startRow);
            Grd.Children.Add(label);

            CheckBox enabled = new() { HorizontalAlignment = HorizontalAlignment.Center };
            // Each binding path indexes a view model collection by zone, e.g. zone 2 binds to
            // Enabled[2], so the collections need an entry per zone.
            enabled.SetBinding(CheckBox.IsCheckedProperty, "Enabled[" + zone + "]");
            Grid.SetRow(enabled, zone + startRow);
            Grid.SetColumn(enabled, 1);
            Grd.Children.Add(enabled);

            RadNumericUpDown from = new RadNumericUpDown();
            from.SetBinding(RadRangeBase.ValueProperty, "From[" + zone + "]");
            // The From and To spinners accept values from 0 to 100.
            from.Minimum = 0;
            from.Maximum = 100;
            Grid.SetRow(from, zone + startRow);
            Grid.SetColumn(from, 2);
            Grd.Children.Add(from);

            RadNumericUpDown to = new RadNumericUpDown();
            to.SetBinding(RadRangeBase.ValueProperty, "To[" + zone + "]");
            to.Minimum = 0;
            to.Maximum = 100;
            Grid.SetRow(to, zone + startRow);
            Grid.SetColumn(to, 3);
            Grd.Children.Add(to);

            ComboBox function = new ComboBox();
            // Every zone's combo box offers the same list, while its selection binds to that
            // zone's Function entry.
            function.SetBinding(ItemsControl.ItemsSourceProperty, "AvailableMeasurementTypes");
            function.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedItemProperty, "Function[" + zone + "]");
            Grid.SetRow(function, zone + startRow);
            Grid.SetColumn(function, 4);
            Grd.Children.Add(function);

            CheckBox alarm = new() { HorizontalAlignment = HorizontalAlignment.Center };
            alarm.SetBinding(CheckBox.IsCheckedProperty, "Alarm[" + zone + "]");
            Grid.SetRow(alarm, zone + startRow);
            Grid.SetColumn(alarm, 5);
            Grd.Children.Add(alarm);

            RadNumericUpDown alarmlow = new RadNumericUpDown();
            alarmlow.SetBinding(RadNumericUpDown.ValueProperty, "TLessThan[" + zone + "]");
            // The alarm limit spinners are enabled only while that zone's Alarm entry is true.
            alarmlow.SetBinding(RadNumericUpDown.IsEnabledProperty, "Alarm[" + zone + "]");
            Grid.SetRow(alarmlow, zone + startRow);
            Grid.SetColumn(alarmlow, 6);
            Grd.Children.Add(alarmlow);

            RadNumericUpDown alarmhigh = new RadNumericUpDown();
            alarmhigh.SetBinding(RadNumericUpDown.ValueProperty, "TGreaterThan[" + zone + "]");
            alarmhigh.SetBinding(RadNumericUpDown.IsEnabledProperty, "Alarm[" + zone + "]");
            Grid.SetRow(alarmhigh, zone + startRow);
            Grid.SetColumn(alarmhigh, 7);
            Grd.Children.Add(alarmhigh);

            var banner = new RadColorPicker();
            banner.SetBinding(Telerik.Windows.Controls.RadColorPicker.SelectedColorProperty, "Colour[" + zone + "]");
            // The Tag keeps the zone index so ColourChange knows which Colour entry to write.
            banner.Tag = zone;
            banner.SelectedColorChanged += ColourChange;
            Grid.SetRow(banner, zone + startRow);
            Grid.SetColumn(banner, 8);
            Grd.Children.Add(banner);
        }

        // The grid height grows 30 per zone over a base of 120, e.g. 4 zones give 240.
        Grd.Height = (120 + (numberOfZones * 30));
    }

    private void ColourChange(object sender, EventArgs e)
    {
        var colourPicker = (RadColorPicker)sender;
        // Writes the picked colour into the zone's Colour entry using the index stored in the
        // picker's Tag.
        _viewModel.Colour[(int)colourPicker.Tag] = colourPicker.SelectedColor;
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Finish closes the window just as Cancel does and sets no dialog result.
    /// </summary>
    private void FinishButton_OnClick(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
