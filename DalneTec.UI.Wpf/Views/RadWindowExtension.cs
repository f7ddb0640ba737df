using System.Windows;
using Telerik.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Extension class added because of RadWindow DialogResult property which isn't bindable
    /// </summary>
    
    public static class RadWindowExtension
    {
        // Using a DependencyProperty as the backing store for BindableDialogResult.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty BindableDialogResultProperty =
            DependencyProperty.RegisterAttached("DialogResult", typeof(bool?), typeof(RadWindowExtension),
            new PropertyMetadata(new PropertyChangedCallback(BindableDialogResultPropertyChanged)));

        // Setter
        public static void SetDialogResult(RadWindow radWindow, bool? value)
        {
            // A null window, such as a target that is not a RadWindow, is ignored.
            if (radWindow != null)
            {
                // Writes RadWindow's own DialogResult property, not the attached property.
                radWindow.SetValue(RadWindow.DialogResultProperty, value);

                // Only true closes the window; false or null leaves it open.
                if (value.HasValue && (value == true))
                {
                    //Closes the window when the dialog result is set to true.
                    radWindow.Close();
                }
            }
        }
        // Getter
        public static bool? GetDialogResult(RadWindow radWindow)
        {
            // Reads the attached property, not RadWindow.DialogResultProperty.
            return (radWindow != null) ? radWindow.GetValue(BindableDialogResultProperty) as bool? : null;
        }

        // Changed Event
        private static void BindableDialogResultPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Runs whenever the bound value changes, so a binding set to true closes the window.
            SetDialogResult(d as RadWindow, e.NewValue as bool?);
        }
    }
}
