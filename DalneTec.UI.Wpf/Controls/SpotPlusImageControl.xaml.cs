/*
 * Exposes a ControlViewModel dependency property and, whenever it changes to a different object,
 * copies the new view model into the DataContext of the ImageControl element defined in the XAML,
 * so that element's bindings resolve against it.
 */
using System.Windows;
using System.Windows.Controls;
using DalneTec.UI.Wpf.ViewModels.SpotPlus;

namespace DalneTec.UI.Wpf.Controls
{
    /// <summary>
    /// Interaction logic for SpotPlusImageControl.xaml
    /// </summary>
    public partial class SpotPlusImageControl : UserControl
    {
        public static readonly DependencyProperty ControlViewModelProperty =
            DependencyProperty.Register(
                "ControlViewModel",
                typeof(SpotPlusImageControlVm),
                typeof(SpotPlusImageControl),
                new PropertyMetadata(OnViewModelChanged));

        public SpotPlusImageControlVm ControlViewModel
        {
            get { return (SpotPlusImageControlVm)GetValue(ControlViewModelProperty); }
            set { SetValue(ControlViewModelProperty, value); }
        }

        public SpotPlusImageControl()
        {
            InitializeComponent();
        }

        private static void OnViewModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // By the time this callback runs, ControlViewModel already returns the new value, so
            // reading the property here is the same as using e.NewValue.
            if (!Equals(e.OldValue, e.NewValue))
            {
                ((SpotPlusImageControl)d).ImageControl.DataContext = ((SpotPlusImageControl)d).ControlViewModel;
            }
        }
    }
}
