/*
 * A plain dialog whose OK button closes it with DialogResult true and whose Cancel button closes
 * it with false.
 */
using System.Windows;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for ProcessControlItemsConfiguration.xaml
    /// </summary>
    public partial class ProcessControlItemsConfiguration
    {
        public ProcessControlItemsConfiguration()
        {
            InitializeComponent();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set before Close so the caller sees the outcome.
            DialogResult = true;
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
