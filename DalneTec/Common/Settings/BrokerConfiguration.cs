using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings;

/// <summary>
/// A scan data source that a scan broker serves.
/// </summary>
public class BrokerConfiguration
{
    public ScanDataSource ScanSource { get; set; }
}
