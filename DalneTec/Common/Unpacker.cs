using DalneTec.Common.Licensing;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DalneTec.Common
{
    /// <summary>
    /// Reads a licence key: base-32 text that the licence server encrypted for this machine's key.
    /// The decrypted fields come in the order of LicenseInfo's properties. A key that does not
    /// decode, decrypt or name this product is refused with InvalidLicenseException.
    /// </summary>
    public class Unpacker
    {
        private readonly ProductCode _productCode;

        public Unpacker(ProductCode productCode)
        {
            _productCode = productCode;
        }

        /// <summary>
        /// Without the server's public key nothing can be decrypted, so the key is refused.
        /// </summary>
        public LicenseInfo Unpack(CngKey machineKey, string licenseKey)
        {
            return Unpack(machineKey, null, licenseKey);
        }

        public LicenseInfo Unpack(CngKey machineKey, CngKey publicServerKey, string licenseKey)
        {
            try
            {
                byte[] data = new Receiver(machineKey, publicServerKey).Receive(BaseConverter.FromBase32(licenseKey));
                using (var reader = new BinaryReader(new MemoryStream(data)))
                {
                    var info = new LicenseInfo
                    {
                        ProductCode = (ProductCode)reader.ReadByte(),
                        PurchaseCode = new PurchaseCode(reader.ReadBytes(12)),
                        DeviceCount = reader.ReadByte(),
                        ExpiryDay = reader.ReadUInt16(),
                        SpecialNumber = reader.ReadUInt32(),
                        Sequence = reader.ReadUInt16(),
                        Schema = reader.ReadByte(),
                        Features = reader.ReadUInt32(),
                        ClientID = reader.ReadByte()
                    };
                    if (info.ProductCode != _productCode)
                    {
                        throw new InvalidLicenseException();
                    }
                    return info;
                }
            }
            catch (Exception e) when (e is not InvalidLicenseException)
            {
                throw new InvalidLicenseException();
            }
        }
    }
}
