/*
 * Converts numbers and strings to and from byte arrays with the lowest byte first, and formats a
 * 32-bit address as dotted text in either byte order; ToInt32(ToBytes(x), 0) gives back x, and
 * likewise for the 16- and 64-bit pairs.
 */
namespace DalneTec.Devices.IOModules.Beckhoff.Utilities;

public static class ByteConversion
{
    public static byte[] ToBytes(short value) =>
        [
            (byte)((value >> 0) & 0xFF),
            (byte)((value >> 8) & 0xFF),
        ];

    public static byte[] ToBytes(int value) =>
        [
            (byte)((value >> 0) & 0xFF),
            (byte)((value >> 8) & 0xFF),
            (byte)((value >> 16) & 0xFF),
            (byte)((value >> 24) & 0xFF),
        ];

    public static byte[] ToBytes(long value) =>
        [
            (byte)((value >> 0) & 0xFF),
            (byte)((value >> 8) & 0xFF),
            (byte)((value >> 16) & 0xFF),
            (byte)((value >> 24) & 0xFF),
            (byte)((value >> 32) & 0xFF),
            (byte)((value >> 40) & 0xFF),
            (byte)((value >> 48) & 0xFF),
            (byte)((value >> 56) & 0xFF),
        ];

    /// <summary>
    /// Each char keeps only its low 8 bits, and a string longer than padToLength is not cut; "AB"
    /// with padToLength 4 gives 41 42 00 00.
    /// </summary>
    public static byte[] ToBytes(string s, int padToLength = 0)
    {
        if (padToLength > s.Length)
        {
            s = s.PadRight(padToLength, '\0');
        }
        byte[] buffer = new byte[s.Length];
        for (int i = 0; i < buffer.Length; ++i)
        {
            buffer[i] = (byte)s[i];
        }
        return buffer;
    }

    /// <summary>
    /// A negative result comes from the short cast: high 0xFF with low 0xFE sums to 0xFFFE, which
    /// is -2.
    /// </summary>
    public static short ToInt16(byte highByte, byte lowByte) =>
        (short)((highByte << 8) + lowByte);

    public static short ToInt16(byte[] buffer, int index) =>
        ToInt16(buffer[index + 1], buffer[index]);

    public static int ToInt32(byte[] buffer, int index) =>
        (buffer[index + 0] << 0) + (buffer[index + 1] << 8) + (buffer[index + 2] << 16) + (buffer[index + 3] << 24);

    /// <summary>
    /// Each byte is widened to long before shifting, because an int shift count is taken modulo 32,
    /// so a shift of 32 would act as a shift of 0.
    /// </summary>
    public static long ToInt64(byte[] buffer, int index) =>
        ((long)buffer[index + 0] << 0) + ((long)buffer[index + 1] << 8) + ((long)buffer[index + 2] << 16) + ((long)buffer[index + 3] << 24) +
        ((long)buffer[index + 4] << 32) + ((long)buffer[index + 5] << 40) + ((long)buffer[index + 6] << 48) + ((long)buffer[index + 7] << 56);

    /// <summary>
    /// Maps each byte to the char with the same code and keeps NUL padding rather than stopping at
    /// it.
    /// </summary>
    public static string ToString(byte[] buffer, int index, int count)
    {
        string s = string.Empty;
        for (int i = 0; i < count; ++i)
        {
            char c = (char)buffer[i + index];
            s += c;
        }
        return s;
    }

    public static string AddressToString(uint address)
    {
        uint n1 = (address >> 0) & 0xFF;
        uint n2 = (address >> 8) & 0xFF;
        uint n3 = (address >> 16) & 0xFF;
        uint n4 = (address >> 24) & 0xFF;
        return $"{n1}.{n2}.{n3}.{n4}";
    }

    public static string ReversedAddressToString(uint address)
    {
        uint n1 = (address >> 0) & 0xFF;
        uint n2 = (address >> 8) & 0xFF;
        uint n3 = (address >> 16) & 0xFF;
        uint n4 = (address >> 24) & 0xFF;
        return $"{n4}.{n3}.{n2}.{n1}";
    }
}
