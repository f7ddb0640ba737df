using DalneTec.UI.Wpf.ViewModels.Glass;
using Telerik.Windows.Controls;

namespace DalneTec.UI.Wpf.Views.Glass
{
    /// <summary>
    /// Window of the glass furnace configuration; the dialog service gives it its view model, whose close
    /// request closes it with the given result.
    /// </summary>
    public class GlassFurnaceConfigurationWindow : RadWindow
    {
        public GlassFurnaceConfigurationWindow()
        {
            DataContextChanged += (sender, e) =>
            {
                if (e.NewValue is GlassFurnaceConfigurationWindowViewModel viewModel)
                {
                    viewModel.CloseRequest += (s, dialogResult) =>
                    {
                        DialogResult = dialogResult;
                        Close();
                    };
                }
            };
        }
    }
}
