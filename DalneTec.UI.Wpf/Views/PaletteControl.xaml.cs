using System.Windows.Controls;
using System.Windows.Input;
using DalneTec.UI.Wpf.ViewModels;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for PaletteControl.xaml
    /// </summary>
    public partial class PaletteControl
    {
        private bool _isDraggingTop;
        private bool _isDraggingMid;
        private int _startYPos;
        private int _currYPos;

        //We need the palette to be consistent with what we are editing so track these values here
        private int _splitTopLevel = 256;
        private int _splitMidLevel = 64;

        public PaletteControl()
        {
            InitializeComponent();
            // Use the user's culture for the control's text, so bound numbers follow local
            // formatting instead of the XAML default.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private void ItemControl_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
            if (DataContext is PaletteControlViewModel vm)
            {
                // On resize, reload both splits from the view model so the local drag state and
                // label positions match what is being edited.
                vm.TemperatureTopLevel = _splitTopLevel = vm.PaletteSplitTop;
                vm.TemperatureMidLevel = _splitMidLevel = vm.PaletteSplitMid;
                UpdateTemperaturePositions(vm.PaletteSplitTop, vm.PaletteSplitMid);
            }
        }

        /// <summary>
        /// Levels are pixel offsets up from the bottom of the palette, applied as bottom margins,
        /// so a larger value moves a label up.
        /// </summary>
        private void UpdateTemperaturePositions(int splitTopLevel, int splitMidLevel)
        {
            var vm = DataContext as PaletteControlViewModel;
            double margin;

            //Adjust the locations of the labels to correspond with the split levels, adjusting for the width of the labels
            margin = splitTopLevel - TextBlockTopLevel.ActualHeight / 2f; //Set the top label level to the split top until we run out of palette colors
            // Keep the whole top label inside the palette. With 256 colours and a 16 px label,
            // split 250 gives 242, which is clamped to 240.
            if (margin > vm.BasePalette.Length - TextBlockTopLevel.ActualHeight) margin = vm.BasePalette.Length - TextBlockTopLevel.ActualHeight;
            TextBlockTopLevel.Margin = new System.Windows.Thickness(0, 0, 0, margin);
            // The cursor marker is not clamped and follows the split exactly.
            TextBlockTopLevelCursor.Margin = new System.Windows.Thickness(0, 0, 0, splitTopLevel - TextBlockTopLevel.ActualHeight / 2f + 1);


            margin = splitMidLevel - TextBlockMidLevel.ActualHeight / 2f; //Set the mid label level to the split mid without going below the bottom of the palette
            // Keep the mid label from going below the bottom of the palette.
            if (margin < 0) margin = 0f;
            TextBlockMidLevel.Margin = new System.Windows.Thickness(0, 0, 0, margin);
            TextBlockMidLevelCursor.Margin = new System.Windows.Thickness(0, 0, 0, splitMidLevel - TextBlockMidLevelCursor.ActualHeight / 2f + 1);
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            //Get the temperature split levels from view model
            var vm = DataContext as PaletteControlViewModel;

            //Determine the start Y position for this particular click. 
            //Now when the user clicks the mouse we know exactly where the pointer is relative to the control
            _startYPos = GetCurrentMouseYPosition();

            // Reload both levels so a release without a drag pushes back the current values.
            _splitTopLevel = vm.PaletteSplitTop;
            _splitMidLevel = vm.PaletteSplitMid;

            //Allow holding the mouse down on the text to drag
            //Sensitive regions are the iso markers
            if (e.Source == TextBlockTopLevelCursor)
            {
                _isDraggingTop = true;
                // Start the drag from the view model's current value, not a stale local copy.
                _splitTopLevel = vm.PaletteSplitTop;
                Cursor = Cursors.ScrollNS;
            }
            else if (e.Source == TextBlockMidLevelCursor)
            {
                _isDraggingMid = true;
                _splitMidLevel = vm.PaletteSplitMid;
                Cursor = Cursors.ScrollNS;
            }
        }

        private void Grid_MouseMove(object sender, MouseEventArgs e)
        {
            var vm = DataContext as PaletteControlViewModel;

            //Get the Mouse position along the Y axis and determine the difference in terms of pixels
            _currYPos = GetCurrentMouseYPosition();
            // Screen Y grows downward, so moving the mouse up gives a positive diff and raises the
            // level.
            var diff = _startYPos - _currYPos;

            if (diff != 0)
            {
                // Reset the reference point on each move so every diff is only the step since the
                // last event.
                _startYPos = _currYPos;

                if (_isDraggingTop)
                {
                    //Adjust the position of the level accordingly
                    _splitTopLevel += diff;

                    //Limit the top level min
                    if (_splitTopLevel <= _splitMidLevel + TextBlockMidLevel.ActualHeight / 2f + 2)
                        _splitTopLevel = _splitMidLevel + (int)(TextBlockMidLevel.ActualHeight / 2f + 2);

                    //Limit the top level to max
                    else if (_splitTopLevel > vm.BasePalette.Length) _splitTopLevel = vm.BasePalette.Length;

                    vm.TemperatureTopLevel = _splitTopLevel;
                    vm.PaletteSplitTop =_splitTopLevel;
                    UpdateTemperaturePositions(_splitTopLevel, _splitMidLevel);
                }
                else if (_isDraggingMid)
                {
                    //Adjust the position of the level accordingly
                    _splitMidLevel += diff;

                    //Limit the mid level to min
                    if (_splitMidLevel < 0) _splitMidLevel = 0;

                    //Limit the middle level to not be greater than the top level
                    else if (_splitMidLevel >= _splitTopLevel - TextBlockTopLevel.ActualHeight / 2f - 2)
                        _splitMidLevel = _splitTopLevel - (int)(TextBlockTopLevel.ActualHeight / 2f + 2);

                    vm.TemperatureMidLevel = _splitMidLevel;
                    vm.PaletteSplitMid = _splitMidLevel;

                    UpdateTemperaturePositions(_splitTopLevel, _splitMidLevel);
                }
            }
        }

        /// <summary>
        /// Leaving the grid ends any drag, so a button released outside cannot leave a drag stuck
        /// on.
        /// </summary>
        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            //Resume default any time the mouse leaves the grid
            _isDraggingTop = false;
            _isDraggingMid = false;
            Cursor = Cursors.Arrow;
        }

        private void Grid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var vm = DataContext as PaletteControlViewModel;

            _isDraggingTop = false;
            _isDraggingMid = false;

            // This runs on every release, even without a drag, and pushes the local levels back to
            // the view model.
            vm.TemperatureTopLevel = _splitTopLevel;
            vm.TemperatureMidLevel = _splitMidLevel;

            vm.PaletteSplitTop = _splitTopLevel;
            vm.PaletteSplitMid = _splitMidLevel;

            UpdateTemperaturePositions(_splitTopLevel, _splitMidLevel);

            //Resume default any time the mouse button is released over this area
            Cursor = Cursors.Arrow;
        }
        
        private int GetCurrentMouseYPosition()
        {
            return (int)Mouse.GetPosition(ItemControl).Y;
        }
    }
}
