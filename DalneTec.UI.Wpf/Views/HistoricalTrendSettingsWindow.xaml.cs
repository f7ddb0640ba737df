namespace DalneTec.UI.Wpf.Views;

using System.Globalization;
using System.Windows;
using Telerik.Windows.Controls;

/// <summary>
/// Control for Historical Trend Settings Window page
/// </summary>
public partial class HistoricalTrendSettingsWindow : RadWindow
{
    /// <summary>
    /// Initializes a new instance of the <see cref="HistoricalTrendSettingsWindow"/> class.
    /// </summary>
    public HistoricalTrendSettingsWindow()
    {
        // Here the language is set before InitializeComponent, while the histogram settings window
        // sets it after.
        this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        this.InitializeComponent();
    }

    /// <summary>
    /// When Ok button clicked, DialogResult = true
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void OKButton_Click(object sender, RoutedEventArgs e)
    {
        // A true DialogResult tells the caller to keep the edited settings.
        this.DialogResult = true;
        this.Close();
    }

    /// <summary>
    /// When Cancel button clicked, DialogResult = false
    /// </summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
        // A false DialogResult tells the caller to discard the edits made in this window.
        this.DialogResult = false;
        this.Close();
    }
}
