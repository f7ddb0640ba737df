// Stand-in for the licensing of Traeger's OPC UA SDK (Opc.UaFx); not the vendor's code.
// No key is valid here: the licence always reads as expired, whatever key is set.
namespace Opc.UaFx
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }

        public static OpcLicenseInfo LicenseInfo { get; } = new();
    }

    public sealed class OpcLicenseInfo
    {
        public bool IsExpired => true;
    }
}
