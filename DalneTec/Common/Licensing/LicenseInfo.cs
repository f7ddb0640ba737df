/*
 * Holds the fields of a decoded license, settable only inside the assembly, with helpers that turn
 * the raw feature bits, day count and client number into usable values.
 */
using System;

namespace DalneTec.Common.Licensing
{
    public sealed class LicenseInfo
    {
        internal static DateTime ExpireStartDate = new DateTime(2020, 01, 01).ToUniversalTime();

        internal LicenseInfo() { }

        public ProductCode ProductCode { get; internal set; }
        public PurchaseCode PurchaseCode { get; internal set; }
        public byte DeviceCount { get; internal set; }
        public ushort ExpiryDay { get; internal set; }
        public uint SpecialNumber { get; internal set; }
        public ushort Sequence { get; internal set; }
        public byte Schema { get; internal set; }
        public uint Features { get; internal set; }
        public byte ClientID { get; internal set; }

        public bool GetFeature(ushort feature)
        {
            // Features is a bit set: with Features = 5 (binary 101), features 0 and 2 are on and
            // feature 1 is off.
            int bits = 1 << feature;
            return (Features & bits) != 0;
        }

        public DateTime GetExpiryDate()
        {
            // ExpiryDay counts days from ExpireStartDate, so 30 gives a date 30 days after it.
            return ExpireStartDate.AddDays(ExpiryDay);
        }

        public ClientInformation GetClientInformation()
        {
            return (ClientInformation)ClientID;
        }
    }
}
