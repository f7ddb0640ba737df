/*
 * Lets the user drag two markers beside a palette strip to set a top and a mid split level, and
 * writes each change back to the PaletteControlPlugin in DataContext. Mouse down records the start
 * y and picks which marker is being dragged. Each mouse move turns the y change into a level
 * change, clamps it, pushes it to the plugin and repositions the labels. Mouse up ends the drag
 * and pushes both levels again, while mouse leave only ends it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DalneTec.UI.Wpf.VideoDisplay
{
    /// <summary>
    /// Interaction logic for PaletteControlPluginContent.xaml
    /// </summary>
    public partial class PaletteControlPluginContent : UserControl
    {
        /// <summary>
        /// Cached split levels in palette-entry units. They start at 256 and 64 and are reloaded
        /// from the plugin on a size change and on mouse down.
        /// </summary>
        private int _splitTopLevel = 256;

        private int _splitMidLevel = 64;

        private bool _isDraggingTop;

        private bool _isDraggingMid;

        // y pos where the mouse was clicked to start a drag
        private int _startYPos;

        // last mouse movement y pos
        private int _currYPos;

        public PaletteControlPluginContent()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A resize changes the pixel height per palette entry, so the labels are placed again from
        /// the plugin's current splits.
        /// </summary>
        private void ItemControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (DataContext is PaletteControlPlugin plugin)
            {
                plugin.TemperatureTopLevel = _splitTopLevel = plugin.PaletteSplitTop;
                plugin.TemperatureMidLevel = _splitMidLevel = plugin.PaletteSplitMid;
                UpdateTemperaturePositions(plugin.PaletteSplitTop, plugin.PaletteSplitMid);
            }
        }

        /// <summary>
        /// Updates the position of the temperature labels.
        /// </summary>
        /// <param name="splitTopLevel">Top temperature split.</param>
        /// <param name="splitMidLevel">Mid temperature split.</param>
        private void UpdateTemperaturePositions(int splitTopLevel, int splitMidLevel)
        {
            var plugin = (DataContext as PaletteControlPlugin)!;

            // Pixels per palette entry: a desired height of 512 with 256 entries gives 2, so top
            // level 200 puts its marker 400 px up, less one label height.
            var itemControlHeight = ItemControl.DesiredSize.Height / plugin.BasePalette.Length;

            // Positions are bottom margins, so level 0 sits at the bottom of the strip and higher
            // levels move up.
            double topMargin = splitTopLevel * itemControlHeight - TextBlockTopLevel.ActualHeight;
            TextBlockTopLevel.Margin = new Thickness(0, 0, 0, topMargin - TextBlockTopLevel.ActualHeight / 2);
            TextBlockTopLevelCursor.Margin = new Thickness(0, 0, 0, topMargin);

            double midMargin = splitMidLevel * itemControlHeight - (TextBlockTopLevel.ActualHeight / 4);
            // Clamping at zero keeps the mid label from being pushed below the strip when the
            // level is near 0.
            if (midMargin < 0) midMargin = 0;
            TextBlockMidLevel.Margin = new Thickness(0, 0, 0, midMargin);
            TextBlockMidLevelCursor.Margin = new Thickness(0, 0, 0, midMargin);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var plugin = (DataContext as PaletteControlPlugin)!;
            // capture mouse y-pos when mouse was clicked
            _startYPos = GetCurrentMouseYPosition();

            // Reload both levels so a release without a drag pushes back the current values.
            _splitTopLevel = plugin.PaletteSplitTop;
            _splitMidLevel = plugin.PaletteSplitMid;

            // Only a press on one of the cursor text blocks sets a drag flag. A press elsewhere
            // leaves both flags false, so later moves change nothing.
            if (e.Source == TextBlockTopLevelCursor)
            {
                _isDraggingTop = true;
                _splitTopLevel = plugin.PaletteSplitTop;
                Cursor = Cursors.ScrollNS;
                return;
            }

            if (e.Source == TextBlockMidLevelCursor)
            {
                _isDraggingMid = true;
                _splitMidLevel = plugin.PaletteSplitMid;
                Cursor = Cursors.ScrollNS;
                return;
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            var plugin = (DataContext as PaletteControlPlugin)!;
            _currYPos = GetCurrentMouseYPosition();
            // Moving up lowers y and gives a positive diff, which raises the level. Each pixel
            // moves the level by one, whatever the row height.
            var diffYPos = _startYPos - _currYPos;

            if (diffYPos != 0)
            {
                // The start is reset on every move, so each diff covers only the latest step.
                _startYPos = _currYPos;

                if (_isDraggingTop)
                {
                    _splitTopLevel += diffYPos;

                    // The top level stays at least half a mid label height plus 2 above mid. With
                    // mid 64 and a 20 px label, the floor is 64 + 10 + 2 = 76, and the ceiling is
                    // the palette length.
                    if (_splitTopLevel <= _splitMidLevel + (TextBlockMidLevel.ActualHeight / 2) + 2)
                    {
                        _splitTopLevel = _splitMidLevel + (int)(TextBlockMidLevel.ActualHeight / 2) + 2;
                    }
                    else if (_splitTopLevel > plugin.BasePalette.Length)
                    {
                        _splitTopLevel = plugin.BasePalette.Length;
                    }
                    
                    plugin.TemperatureTopLevel = _splitTopLevel;
                    plugin.PaletteSplitTop = _splitTopLevel;
                    UpdateTemperaturePositions(_splitTopLevel, _splitMidLevel);

                    return;
                }

                if (_isDraggingMid)
                {
                    _splitMidLevel += diffYPos;

                    // Mid stays at 0 or above and below top by half a top label height plus 2.
                    // With top 256 and a 20 px label, the ceiling is 256 - 10 - 2 = 244.
                    if (_splitMidLevel < 0)
                    {
                        _splitMidLevel = 0;
                    }
                    else if (_splitMidLevel >= (_splitTopLevel - (TextBlockTopLevel.ActualHeight / 2) - 2))
                    {
                        _splitMidLevel = _splitTopLevel - (int)(TextBlockTopLevel.ActualHeight / 2) - 2;
                    }

                    plugin.TemperatureMidLevel = _splitMidLevel;
                    plugin.PaletteSplitMid = _splitMidLevel;
                    UpdateTemperaturePositions(_splitTopLevel, _splitMidLevel);

                    return;
                }
            }
        }

        /// <summary>
        /// Ends the drag without pushing the levels, since each move has already written them to
        /// the plugin.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            _isDraggingTop = false;
            _isDraggingMid = false;

            Cursor = Cursors.Arrow;
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var plugin = (DataContext as PaletteControlPlugin)!;
            _isDraggingTop = false;
            _isDraggingMid = false;

            // Both the temperature levels and the palette splits get the same values, keeping the
            // two pairs in step.
            plugin.TemperatureTopLevel = _splitTopLevel;
            plugin.TemperatureMidLevel = _splitMidLevel;

            plugin.PaletteSplitTop = _splitTopLevel;
            plugin.PaletteSplitMid = _splitMidLevel;
            UpdateTemperaturePositions(_splitTopLevel, _splitMidLevel);

            Cursor = Cursors.Arrow;
        }

        private int GetCurrentMouseYPosition()
        {
            // Y is measured relative to ItemControl and truncated to whole pixels.
            return (int)(Mouse.GetPosition(ItemControl).Y);
        }

        private void VerticalLinearScale_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            VerticalLinearScale.InvalidateMeasure();
        }
    }
}
