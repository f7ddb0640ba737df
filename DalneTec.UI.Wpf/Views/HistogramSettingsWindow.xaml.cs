namespace DalneTec.UI.Wpf.Views;

using System.Globalization;
using Telerik.Windows.Controls;

/// <summary>
/// Control for Histogram Settings Window page
/// </summary>
public partial class HistogramSettingsWindow : RadWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HistogramSettingsWindow"/> class.
    /// </summary>
    public HistogramSettingsWindow()
    {
        this.InitializeComponent();
        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
    }

    /// <summary>
    /// When Ok button clicked, DialogResult = true
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void OKButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // Setting DialogResult true lets the caller apply the changed settings, and Close then
        // ends the dialog.
        this.DialogResult = true;
        this.Close();
    }

    /// <summary>
    /// When Cancel button clicked, DialogResult = false
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
    private void CancelButton_Click(object sender, System.Windows.RoutedEventArgs e)
    {
        // A false DialogResult tells the caller to discard the edited settings.
        this.DialogResult = false;
        this.Close();
    }
}
