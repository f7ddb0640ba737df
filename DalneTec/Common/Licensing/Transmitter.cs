/*
 * Encrypts data for one receiver. An ECDH exchange between the local key and the receiver's public
 * key blob yields the AES key. The output is a fresh random IV followed by the ciphertext, which
 * is the layout Receiver.Receive expects.
 */
using System.IO;
using System.Security.Cryptography;

namespace DalneTec.Common.Licensing
{
    internal class Transmitter
    {
        private CngKey _key;
        private byte[] _receiverKey;

        public Transmitter(CngKey transmitKey, byte[] receiverKey)
        {
            _key = transmitKey;
            _receiverKey = receiverKey;
        }

        public byte[] Transform(byte[] packedData)
        {
            byte[] transformedBytes = null;
            using (var ecdh = new ECDiffieHellmanCng(_key))
            {
                // _receiverKey must be an ECC public key blob; it is imported on each call and
                // disposed afterwards.
                using (CngKey remoteKey = CngKey.Import(_receiverKey, CngKeyBlobFormat.EccPublicBlob))
                {
                    byte[] sharedKey = ecdh.DeriveKeyMaterial(remoteKey);
                    using (Aes myAes = Aes.Create())
                    {
                        myAes.Key = sharedKey;
                        myAes.GenerateIV();

                        using (var msEncrypt = new MemoryStream())
                        {
                            using (var cryptoTransform = myAes.CreateEncryptor())
                            using (CryptoStream csEncrypt =
                                    new CryptoStream(msEncrypt, cryptoTransform, CryptoStreamMode.Write))
                            {
                                // The IV is written straight to the MemoryStream rather than
                                // through the CryptoStream, so it stays unencrypted ahead of the
                                // ciphertext.
                                msEncrypt.Write(myAes.IV, 0, myAes.IV.Length);
                                csEncrypt.Write(packedData, 0, packedData.Length);
                                // Closing flushes the final padded block; reading the MemoryStream
                                // before this would lose it.
                                csEncrypt.Close();
                            }
                            transformedBytes = msEncrypt.ToArray();
                        }
                        myAes.Clear();
                    }
                }
            }
            return transformedBytes;
        }
    }
}
