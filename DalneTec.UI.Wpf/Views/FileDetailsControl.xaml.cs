/*
 * Sets the control's language from the current culture, so that values formatted by its bindings
 * follow the user's regional settings.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for FileDetailsControl.xaml
    /// </summary>
    public partial class FileDetailsControl : UserControl
    {
        public FileDetailsControl()
        {
            InitializeComponent();
            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
        }
    }
}
