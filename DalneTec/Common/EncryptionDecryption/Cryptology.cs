/*
 * Encrypts and decrypts strings with AES, using a key and IV fetched from InternalData by fixed
 * identifiers. Text is UTF-8, and ciphertext is carried as Base64. Both methods return the
 * exception text in place of a result when they fail. The class also derives a salted hash by
 * repeating SHA-384 a number of times chosen by the salt's first byte.
 */
using System.IO;
using System.Security.Cryptography;
using DalneTec.Common.InternalData;

namespace DalneTec.Common.EncryptionDecryption;

public static class Cryptology
{
    /// <summary>
    /// These identifiers are passed to InternalData.GetDataForId, which supplies the key and IV
    /// bytes. Both cipher methods use the same pair, so they can reverse each other.
    /// </summary>
    private const long KeyId = 8190544411893345075;
    private const long IvId = -3676274098352019633;

    public static string DecryptString(string stringToDecrypt)
    {
        try
        {
            byte[] encryptedBytes = Convert.FromBase64String(stringToDecrypt);
            MemoryStream mstr = new MemoryStream();

            // Aes.Create defaults to CBC mode with PKCS7 padding, and the decryptor below relies
            // on the same defaults.
            SymmetricAlgorithm mCsp = Aes.Create();
            byte[] iVector = InternalData.InternalData.GetDataForId(IvId);
            byte[] keyBuffer = InternalData.InternalData.GetDataForId(KeyId);

            CryptoStream cs = new CryptoStream(mstr, mCsp.CreateDecryptor(keyBuffer, iVector), CryptoStreamMode.Write);
            cs.Write(encryptedBytes, 0, encryptedBytes.Length);
            // Closing flushes the final padded block into the memory stream; reading it before
            // this would drop the last block. MemoryStream.ToArray still works after the stream is
            // closed.
            cs.Close();

            return System.Text.Encoding.UTF8.GetString(mstr.ToArray());
        }
        catch (Exception ex)
        {
            // Any failure, such as invalid Base64 or wrong padding, returns the exception text as
            // if it were the decrypted string.
            return ex.ToString();
        }
    }

    public static string EncryptString(string stringToEncrypt)
    {
        try
        {
            byte[] data = System.Text.Encoding.UTF8.GetBytes(stringToEncrypt);
            SymmetricAlgorithm mCsp = Aes.Create();
            MemoryStream memStrm = new MemoryStream();
            byte[] iVector = InternalData.InternalData.GetDataForId(IvId);
            byte[] keyBuffer = InternalData.InternalData.GetDataForId(KeyId);
            CryptoStream cs = new CryptoStream(memStrm, mCsp.CreateEncryptor(keyBuffer, iVector), CryptoStreamMode.Write);
            cs.Write(data, 0, data.Length);
            cs.Close();

            return Convert.ToBase64String(memStrm.ToArray());
        }
        catch (Exception ex)
        {
            return ex.ToString();
        }
    }
    
    public static byte[] GenerateHash(string plaintext, byte[] salt)
    {
        byte[] plainTextBuffer = System.Text.Encoding.UTF8.GetBytes(plaintext);
        return GenerateHashInternal(plainTextBuffer, salt);
    }
    
    /// <summary>
    /// NoInlining keeps this method as a separate call, so it is not inlined into GenerateHash.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static byte[] GenerateHashInternal(byte[] plainTextBuffer, byte[] saltBuffer)
    {
        int saltLength = saltBuffer[0];
        // Addition binds tighter than &, so this is (2 + saltLength) & 7, giving 0 to 7 rounds.
        // For example, a first byte of 5 gives 7 & 7 = 7 rounds. A first byte of 6 gives 8 & 7 = 0
        // rounds, so the loop is skipped and an empty array is returned. An empty salt throws on
        // the index.
        int cnt = 2 + saltLength & (8 - 1);

        byte[] hash = [];
        for (int i = 0; i < cnt; i++)
        {
            // Each round hashes plaintext, then salt, then the previous hash. The first round
            // appends nothing, and every later round appends the previous 48-byte SHA-384 result.
            byte[] bytes = new byte[plainTextBuffer.Length + saltBuffer.Length + hash.Length];
            System.Buffer.BlockCopy(plainTextBuffer, 0, bytes, 0, plainTextBuffer.Length);
            System.Buffer.BlockCopy(saltBuffer, 0, bytes, plainTextBuffer.Length, saltBuffer.Length);
            System.Buffer.BlockCopy(hash, 0, bytes, plainTextBuffer.Length + saltBuffer.Length, hash.Length);
            hash = SHA384.HashData(bytes);
        }

        return hash;
    }
}
