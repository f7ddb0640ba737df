/*
 * Tag picker code-behind that makes the view format text with the current culture and uses "|" to
 * split tree paths. When the control loads with a SelectDataTagControlViewModel in single-select
 * mode, it scrolls the tree to the selected tag.
 */
using DalneTec.Common;
using System.Windows;
using System.Windows.Markup;

namespace DalneTec.UI.Wpf.Views
{
    /// <summary>
    /// Interaction logic for SelectDataTagControl.xaml
    /// </summary>
    public partial class SelectDataTagControl
    {
        public SelectDataTagControl()
        {
            InitializeComponent();
            this.Language = XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.Name);
            // This separator must match the one ToPath joins with, or the tree would split the
            // built path into the wrong segments.
            TreeView.PathSeparator = "|";
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if(DataContext is ViewModels.SelectDataTagControlViewModel viewModel)
            {
                if (!viewModel.IsMultiSelect)
                {
                    // In multi-select mode no single tag is the target, so the tree is left where
                    // it is.
                    TreeView.BringPathIntoView(ToPath(viewModel.SelectedTag));
                }
            }
        }

        private string ToPath(TagId? tagId)
        {
            // A null tag gives an empty path.
            if (tagId == null) return "";
            return tagId.DeviceName + "|" + tagId.TagName;
        }
    }
}
