using DalneTec.Common.Licensing;

namespace DalneTec.Common.Settings;

/// <summary>
/// The purchase code and the licence key entered for this installation.
/// </summary>
public class LicenseSettings
{
    public PurchaseCode PurchaseCode { get; set; } = new PurchaseCode();
    public string LicenseKey { get; set; }
}
