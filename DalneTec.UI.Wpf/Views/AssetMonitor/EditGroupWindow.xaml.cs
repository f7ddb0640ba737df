/*
 * Dialog code-behind that uses whatever EditGroupViewModel is put in its DataContext from outside
 * and, once loaded, closes itself with the result carried by that view model's close request.
 */
using System.Globalization;
using System.Windows;
using System.Windows.Markup;
using DalneTec.UI.Wpf.ViewModels.AssetMonitor;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.AssetMonitor
{
    public partial class EditGroupWindow : RadWindow
    {
        public EditGroupWindow()
        {
            InitializeComponent();

            Language = XmlLanguage.GetLanguage(CultureInfo.CurrentCulture.Name);
            Loaded += (s, e) =>
            {
                // If the DataContext is missing or of another type, no close handler is attached.
                if (DataContext is EditGroupViewModel vm)
                {
                    vm.CloseRequest += (o, r) =>
                    {
                        DialogResult = r;
                        Close();
                    };
                }
            };
        }
    }
}
