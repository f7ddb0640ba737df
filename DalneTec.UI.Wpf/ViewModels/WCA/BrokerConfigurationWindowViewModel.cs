/*
 * Plain settable properties carrying a scan source, scanner number, line filter and two product
 * flags, with no change notification.
 */
using DalneTec.Common.Enumerations;

namespace DalneTec.UI.Wpf.ViewModels.WCA;
public class BrokerConfigurationWindowViewModel : MessageViewModel
{
    public ScanDataSource ScanSource { get; set; }
    public int ScannerNumber { get; set; }
    public int LineFilter { get; set; }

    public bool IsWholeProduct { get; set; }
    public bool IsLagProduct { get; set; }
}
