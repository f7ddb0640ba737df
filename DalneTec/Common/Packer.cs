using DalneTec.Common.Licensing;
using System.IO;
using System.Text;

namespace DalneTec.Common
{
    /// <summary>
    /// Writes a licence key request for the licence server: base-32 text of the product code, the
    /// purchase code and this machine's public key, the fields the server's key answers with
    /// (see <see cref="Unpacker"/>). The request holds no secret and grants nothing by itself.
    /// </summary>
    public class Packer
    {
        public string PackRequest(byte[] machinePublicKey, PurchaseCode purchaseCode, ProductCode productCode)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((byte)productCode);
                writer.Write(Encoding.ASCII.GetBytes(purchaseCode.Code ?? string.Empty));
                writer.Write(machinePublicKey);
                writer.Flush();
                return BaseConverter.ToBase32(stream.ToArray());
            }
        }
    }
}
