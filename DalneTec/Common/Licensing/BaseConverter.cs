/*
 * Encodes bytes as text in a 32-symbol alphabet of digits and capitals without I, O, S and V, and
 * decodes that text back to bytes. Each 8-byte block is read as a ulong and becomes a fixed
 * 13-digit group, written least significant digit first, and decoding reverses this group by
 * group. Since 32^13 exceeds 2^64, 13 digits always suffice for a block.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace DalneTec.Common.Licensing
{
    internal static class BaseConverter
    {
        /// <summary>
        /// Returns 8 bytes for each 13-char group. Zero bytes that ToBase32 added as padding
        /// therefore come back as trailing zeros, and an empty string gives an empty array.
        /// </summary>
        public static byte[] FromBase32(string message)
        {
            char[] input = message.ToCharArray();

            if (input.Length % 13 != 0)
                throw new InvalidLicenseException();

            var result = new List<byte>();
            for (int i = 0; i < input.Length; i += 13)
            {
                char[] buffer = new char[13];
                Array.Copy(input, i, buffer, 0, 13);
                // BitConverter uses the machine's byte order, which matches ToBase32 when both run
                // on the same platform.
                result.AddRange(BitConverter.GetBytes(FromBase32(buffer)));
            }

            return result.ToArray();
        }
        public static string ToBase32(byte[] rawMessage)
        {
            // Example: 10 bytes leave a remainder of 2, so 6 zero bytes are added, giving 16 bytes
            // and a 26-char result.
            int padding = rawMessage.Length % 8;

            if (padding > 0)
                padding = 8 - padding;

            byte[] inputBuffer = new byte[padding + rawMessage.Length];
            Array.Copy(rawMessage, 0, inputBuffer, 0, rawMessage.Length);

            var result = new StringBuilder();
            for (int i = 0; i < inputBuffer.Length; i += 8)
            {
                result.Append(ToBase32(BitConverter.ToUInt64(inputBuffer, i)));
            }

            return result.ToString();
        }
        static string ToBase32(ulong start)
        {
            var encoded = new StringBuilder();
            // Digits come out lowest first. A zero block emits none and becomes thirteen '0's
            // after padding, and FromBase32 reads the padded '0's as zero high digits.
            while (start > 0)
            {
                var temp = start / 32;
                ulong remainder = start % 32;
                encoded.Append(ByteToChar((byte)remainder));
                start = temp;
            }

            //add trailing '0's to make it 13 chars long
            return encoded.ToString().PadRight(13, '0');
        }

        /// <summary>
        /// Convert a 13-char base-32 string to an unsigned long
        /// </summary>
        static ulong FromBase32(char[] chars)
        {
            ulong result = 0;

            for (int i = 0; i < chars.Length; i++)
            {
                byte b = CharToByte(chars[i]);
                // Position i carries weight 32^i, the inverse of the lowest-first order that
                // ToBase32 writes.
                double exppart = Math.Pow(32, i);
                result += (ulong)(b * exppart);
            }

            return result;
        }

        static string ByteToChar(byte b)
        {
            if (b >= 0 && b < 10)
                return b.ToString();

            // Adding 55 maps 10 to 'A', and each skipped letter below the target adds one more: 18
            // becomes 'J' and 31 becomes 'Z'.
            byte offset = 55;
            if (b > 17) // skip I
                offset++;
            if (b > 22) // skip O
                offset++;
            if (b > 25) // skip S
                offset++;
            if (b > 27) // skip V
                offset++;

            b += offset;
            var arr = new byte[] { b };
            return Encoding.ASCII.GetString(arr);
        }

        static byte CharToByte(char c)
        {
            if (c >= '0' && c <= '9')
                return (byte)((char)c - '0');

            // Letters after each skipped letter shift down by one per skip. For example, 'J' gives
            // 74 - 65 + 10 - 1 = 18, the inverse of ByteToChar.
            int additionalOffset = 0;
            if (c == 'I') // I is just 1
                return 0x1;


            if (c == 'O') // O is just 0
                return 0x0;

            if (c == 'S') // S is just 5
                return 0x5;

            if (c == 'V')
                c = 'U'; // V is never used

            if (c > 'I') // skip I
                additionalOffset++;

            if (c > 'O') // skip O
                additionalOffset++;

            if (c > 'S') // skip S
                additionalOffset++;

            if (c > 'V') // skip V
                additionalOffset++;


            // Lower-case letters and every other character fall through to the exception.
            if (c >= 'A' && c <= 'Z')
                return (byte)((int)c - 'A' + 10 - additionalOffset);

            throw new InvalidLicenseException();
        }
    }
}
