/*
 * Decrypts a message laid out by Transmitter: the first AES block of data is the IV and the rest
 * is ciphertext. The AES key is ECDH key material derived from the local private key and the
 * sender's public key. Both sides derive the same material from opposite key pairs, so no key
 * travels with the message.
 */
using System.IO;
using System.Security.Cryptography;

namespace DalneTec.Common.Licensing
{
    internal class Receiver
    {
        private CngKey _localKey;
        private CngKey _transKey;

        public Receiver(CngKey receiveKey, CngKey transKey)
        {
            _localKey = receiveKey;
            _transKey = transKey;
        }

        public byte[] Receive(byte[] data)
        {
            byte[] bs = null;
            using (Aes cipher = Aes.Create())
            {
                // BlockSize is in bits, so shifting right by 3 gives bytes: 16 for AES.
                int blockSize = cipher.BlockSize >> 3;
                byte[] iv = new byte[blockSize];
                for (int i = 0; i < iv.Length; i++)
                {
                    iv[i] = data[i];
                }

                using (ECDiffieHellmanCng ecdh = new ECDiffieHellmanCng(_localKey))
                {
                    byte[] aliceKey = ecdh.DeriveKeyMaterial(_transKey);
                    cipher.Key = aliceKey;
                    cipher.IV = iv;

                    using (var cryptoTransform = cipher.CreateDecryptor())
                    using (var msDecrypt = new MemoryStream())
                    using (var csDecrypt = new CryptoStream(msDecrypt, cryptoTransform, CryptoStreamMode.Write))
                    {
                        csDecrypt.Write(data, blockSize, data.Length - blockSize);
                        // Closing the CryptoStream processes the final block and removes padding
                        // before the buffer is read.
                        csDecrypt.Close();
                        bs = msDecrypt.ToArray();
                    }
                    // Clear the key.
                    cipher.Clear();
                }
            }
            return bs;
        }
    }
}
