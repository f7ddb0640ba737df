/*
 * Code-behind for a WPF user control that lets the user choose which way the product runs on a map
 * (up, down, left or right) and whether the scanner is flipped, writing the result into a shared
 * display view model. Each orientation radio handler rotates the control's own scan-direction
 * indicator, sets the view model's axis-swap and time-axis flags and map angle and scales, and
 * then calls UpdateScanDirectionChanges. That call then overrides one map scale component when the
 * flip check box is ticked. The handlers do nothing until a non-null ViewModel has been assigned,
 * and ParentControl must be set before any handler changes the axis swap.
 */
namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for the map direction control.
    /// </summary>
    public partial class DALTATOMapDirectionControl : UserControl
    {
        /// <summary>
        /// Set to true the first time a non-null view model is assigned; every handler and
        /// UpdateScanDirectionChanges is skipped while it is false, so events raised by XAML
        /// initialisation are ignored.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Asked to refresh its bindings whenever the axis-swap flag changes.
        /// </summary>
        private DALTATOLsphdDisplayControl _parentControl;
        private DALTATOLsphdDisplayControlViewModel _viewModel;

        /// <summary>
        /// Gets or sets the parent control.
        /// </summary>
        public DALTATOLsphdDisplayControl ParentControl
        {
            get
            {
                return _parentControl;
            }
            set
            {
                _parentControl = value;
            }
        }

        /// <summary>
        /// Gets or sets the view model of the map direction control.
        /// </summary>
        public DALTATOLsphdDisplayControlViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                // The same object becomes the DataContext, so XAML bindings in this control read
                // the shared view model.
                DataContext = ViewModel;
                if (ViewModel != null)
                {
                    _isInitialized = true;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DALTATOMapDirectionControl"/> class.
        /// </summary>
        public DALTATOMapDirectionControl()
        {
            InitializeComponent();
            // Applies the current culture to this element tree, so bindings format values with the
            // user's culture rather than the WPF default.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
        }

        private void chkScanDirection_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            // This fires once IsChecked is already updated, so reading the box gives the new
            // state.
            UpdateScanDirectionChanges((bool)chkScanDirection.IsChecked);
        }

        private void chkScanDirection_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateScanDirectionChanges((bool)chkScanDirection.IsChecked);
        }

        private void rdbProductUp_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                // Moving between Left/Right and Up/Down changes the indicator rotation, which also
                // resets the flip. Unchecking raises the Unchecked handler at once, so the flip is
                // cleared before the new scales are set.
                if (rotateTransScanDir.Angle != 0)
                {
                    chkScanDirection.IsChecked = false;
                    rotateTransScanDir.Angle = 0;
                }

                // Up and Down both use swapped axes. The parent is refreshed only when the flag
                // actually changes.
                if (!ViewModel.IsAxisSwapped)
                {
                    _viewModel.IsAxisSwapped = true;
                    ParentControl.UpdateBindings();
                }

                ViewModel.IsTimeAxisInversed = false;
                // Up shows the map unrotated with Y mirrored (scale 1, -1), while Down uses (1, 1)
                // with the time axis inverted.
                ViewModel.MapDisplayAngle = 0;
                ViewModel.MapDisplayScaleX = 1;
                ViewModel.MapDisplayScaleY = -1;
                // Must come last because it may overwrite MapDisplayScaleX. For example, Down with
                // flip ticked ends at ScaleX -1, ScaleY 1.
                UpdateScanDirectionChanges((bool)chkScanDirection.IsChecked);
            }
        }

        private void rdbProductDown_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                if (rotateTransScanDir.Angle != 0)
                {
                    chkScanDirection.IsChecked = false;
                    rotateTransScanDir.Angle = 0;
                }

                if (!ViewModel.IsAxisSwapped)
                {
                    _viewModel.IsAxisSwapped = true;
                    ParentControl.UpdateBindings();
                }

                ViewModel.IsTimeAxisInversed = true;
                ViewModel.MapDisplayAngle = 0;
                ViewModel.MapDisplayScaleX = 1;
                ViewModel.MapDisplayScaleY = 1;
                UpdateScanDirectionChanges((bool)chkScanDirection.IsChecked);
            }
        }

        private void rdbProductLeft_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                // Left and Right share the -90 degree indicator rotation, so switching between
                // them keeps the flip state.
                if (rotateTransScanDir.Angle != -90)
                {
                    chkScanDirection.IsChecked = false;
                    rotateTransScanDir.Angle = -90;
                }

                // Left and Right use unswapped axes.
                if (ViewModel.IsAxisSwapped)
                {
                    _viewModel.IsAxisSwapped = false;
                    ParentControl.UpdateBindings();
                }

                ViewModel.IsTimeAxisInversed = true;
                // Left mirrors X (scale -1, 1) with the time axis inverted, while Right uses (1,
                // 1) without inversion.
                ViewModel.MapDisplayAngle = -90;
                ViewModel.MapDisplayScaleX = -1;
                ViewModel.MapDisplayScaleY = 1;
                UpdateScanDirectionChanges((bool)chkScanDirection.IsChecked);
            }
        }

        private void rdbProductRight_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_isInitialized)
            {
                if (rotateTransScanDir.Angle != -90)
                {
                    chkScanDirection.IsChecked = false;
                    rotateTransScanDir.Angle = -90;
                }

                if (ViewModel.IsAxisSwapped)
                {
                    _viewModel.IsAxisSwapped = false;
                    ParentControl.UpdateBindings();
                }

                ViewModel.IsTimeAxisInversed = false;
                ViewModel.MapDisplayAngle = -90;
                ViewModel.MapDisplayScaleX = 1;
                ViewModel.MapDisplayScaleY = 1;
                UpdateScanDirectionChanges((bool)chkScanDirection.IsChecked);
            }
        }

        /// <summary>
        /// Mirrors the indicator horizontally and sets the width-axis flag. It also flips the map
        /// scale on the axis the width runs along: X for Up/Down and Y for Left/Right. For example,
        /// Right with flip ticked ends at ScaleX 1, ScaleY -1.
        /// </summary>
        private void UpdateScanDirectionChanges(bool isScannerFlipped)
        {
            if (_isInitialized)
            {
                if (isScannerFlipped)
                {
                    scaleTransScanDir.ScaleX = -1;
                    ViewModel.IsWidthAxisInversed = true;
                    // When no orientation radio is checked, only the indicator and the width flag
                    // change.
                    if ((rdbProductUp.IsChecked == true) || (rdbProductDown.IsChecked == true))
                    {
                        ViewModel.MapDisplayScaleX = -1;
                    }
                    else if ((rdbProductLeft.IsChecked == true) || (rdbProductRight.IsChecked == true))
                    {
                        ViewModel.MapDisplayScaleY = -1;
                    }
                }
                else
                {
                    // Unflipped resets that scale to 1, which equals the value each radio handler
                    // sets for that component.
                    scaleTransScanDir.ScaleX = 1;
                    ViewModel.IsWidthAxisInversed = false;
                    if ((rdbProductUp.IsChecked == true) || (rdbProductDown.IsChecked == true))
                    {
                        ViewModel.MapDisplayScaleX = 1;
                    }
                    else if ((rdbProductLeft.IsChecked == true) || (rdbProductRight.IsChecked == true))
                    {
                        ViewModel.MapDisplayScaleY = 1;
                    }
                }
            }
        }
    }
}
