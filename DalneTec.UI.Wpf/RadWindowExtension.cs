/*
 * Exposes an attached bool? property, registered under the name DialogResult, so a binding can set
 * a RadWindow's dialog result. Each change of the attached value goes through SetDialogResult,
 * which copies it into the window's own DialogResult and closes the window. GetDialogResult reads
 * the attached value back, and returns null for a null window.
 */
using System.Windows;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf
{
    /// <summary>
    /// Attached property helpers that wrap the DialogResult of RadWindow
    /// </summary>
    public static class RadWindowExtension
    {
        public static void SetDialogResult(RadWindow radWindow, bool? value)
        {
            if (radWindow != null)
            {
                radWindow.SetValue(RadWindow.DialogResultProperty, value);
                // Only true closes the window; false or null just stores the value and leaves the
                // window open.
                if (value.HasValue && value.GetValueOrDefault())
                {
                    radWindow.Close();
                }
            }
        }

        public static bool? GetDialogResult(RadWindow radWindow)
        {
            if (radWindow != null)
            {
                return radWindow.GetValue(BindableDialogResultProperty) as bool?;
            }
            return null;
        }

        public static readonly DependencyProperty BindableDialogResultProperty =
                DependencyProperty.RegisterAttached(nameof(RadWindow.DialogResult),
                                                    typeof(bool?), typeof(RadWindowExtension),
                                                    new PropertyMetadata(BindableDialogResultPropertyChanged));

        private static void BindableDialogResultPropertyChanged(DependencyObject d,
                                                            DependencyPropertyChangedEventArgs e)
        {
            // If the target is not a RadWindow, the cast yields null and nothing happens. A value
            // that is not a bool becomes null.
            SetDialogResult(d as RadWindow, e.NewValue as bool?);
        }
    }
}
