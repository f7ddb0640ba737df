/*
 * Extension method that reports whether a Type is one of a fixed set of built-in integer or
 * floating-point types, and throws ArgumentNullException on null.
 */
using System;

namespace DalneTec.Devices.Api.IO
{
    public static class NumericTypeExtension
    {
        public static bool IsNumeric(this Type dataType)
        {
            if (dataType == null) throw new ArgumentNullException(nameof(dataType));
            // Matching is by exact Type identity, so decimal, char, enums and nullable forms such
            // as int? all return false.
            return ( dataType == typeof(int)
                     || dataType == typeof(double)
                     || dataType == typeof(float)
                     || dataType == typeof(short)
                     || dataType == typeof(int)
                     || dataType == typeof(long)
                     || dataType == typeof(ushort)
                     || dataType == typeof(uint)
                     || dataType == typeof(ulong)
                     || dataType == typeof(byte)
                     || dataType == typeof(sbyte) );
        }
    }
}
