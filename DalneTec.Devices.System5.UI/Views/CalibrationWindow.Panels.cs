using System.Linq;
using System.Windows.Controls;
using DalneTec.DALTATO.PresentationLayer.UIControlPlugins;

namespace DalneTec.Devices.System5.UI.Views
{
    public partial class CalibrationWindow
    {
        /// <summary>
        /// The panel that the calibration temperature list's item template draws for the M value at
        /// the given index; its background marks whether the reference temperature matches it.
        /// </summary>
        private StackPanel GetStackPanel(int index)
        {
            var item = lstbxCalibrationTemperatures.ItemContainerGenerator.ContainerFromIndex(index);
            return DALTATODateTimeSpinnerControl.FindVisualChildren<StackPanel>(item).First();
        }
    }
}
