/*
 * Converts between 16-bit register values and bytes, bits and text. A short splits into low and
 * high bytes, which can be joined back, and single bits can be tested or set. Registers can also
 * be rendered as hex or ASCII, and an IPv4 address can be packed into two registers or read back
 * from them.
 */
using System;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;

namespace DalneTec.Modbus
{
    public static class TypeHelper
    {
		/// <summary>
		/// Returns the low byte first, so 0x1234 gives { 0x34, 0x12 }.
		/// </summary>
		public static byte[] ReadBytes(short pShort)
		{
			var high = (byte)(pShort >> 8);
			var low = (byte)(pShort & 0xFF);

			return new[] { low, high };
		}

		/// <summary>
		/// Inverse of ReadBytes: SetBytes(0x34, 0x12) is 0x1234, and a high byte of 0x80 or more
		/// gives a negative short.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static short SetBytes(byte lowByte, byte highByte)
		{
			return (short)(lowByte + (highByte << 8));
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool ReadBit(byte pByte, short bitPos)
		{
			return (pByte & (1 << bitPos)) != 0;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool ReadBit(short pBytes, short bitPos)
		{
			return (pBytes & (1 << bitPos)) != 0;
		}

		/// <summary>
		/// Removes the NUL padding that fixed-width register text carries.
		/// </summary>
		public static string ReadAscii(byte[] bytes)
		{
			// Get ASCII stlyed serial number
			return Encoding.ASCII.GetString(bytes).Replace("\0", "");
		}

		public static byte SetBit(byte pByte, int bitPos, bool bit)
		{
			var mask = (byte)(1 << bitPos);
			// Set the bit to 0
			if (!bit)
				return (byte)(pByte & ~mask);
			return (byte)(pByte | mask);
		}

		public static short SetBit(short pBytes, int bitPos, bool bit)
		{
			var mask = (short)(1 << bitPos);
			// Set the bit to 0
			if (!bit)
				return (short)(pBytes & ~mask);
			return (short)(pBytes | mask);
		}

		/// <summary>
		/// Each register is written low byte first as two hex digits, so 0x1234 becomes "3412".
		/// </summary>
		public static string ReadHex(short[] regBuf)
		{
			// LOW, HIGH
			var stringBuilder = new StringBuilder();
			foreach (var r in regBuf)
			{
				var bytes = ReadBytes(r);
				var low = (bytes[0]).ToString("x");
				if (low.Length == 1)
				{
					//Pad leading zero when required
					low = "0" + low;
				}
				stringBuilder.Append(low);
				var high = (bytes[1]).ToString("x");
				if (high.Length == 1)
				{
					//Pad leading zero when required
					high = "0" + high;
				}
				stringBuilder.Append(high);
			}

			return stringBuilder.ToString();
		}


		public static string ReadIPAddress(short[] ipBuffer)
		{

			// The first register holds the last two parts of the IP address
			var lowBytes = ReadBytes(ipBuffer[0]);
			// The second register holds the first two parts of the IP address
			var highBytes = ReadBytes(ipBuffer[1]);

			// Register 1 holds the first two octets with the first in its high byte, and register
			// 0 holds the last two.
			return $"{highBytes[1]}.{highBytes[0]}.{lowBytes[1]}.{lowBytes[0]}";

		}

		public static short[] SetIPAddress(string ipMask)
		{
			short[] ipBuffer = new short[2] { 0, 0 };

			IPAddress address;

			IPAddress.TryParse(ipMask, out address);

			var bytesMask = address.GetAddressBytes();

			var bytes = new byte[4];

			bytes[0] = bytesMask[1];
			bytes[1] = bytesMask[0];
			bytes[2] = bytesMask[3];
			bytes[3] = bytesMask[2];

			ipBuffer[0] = BitConverter.ToInt16(bytes, 2);
			ipBuffer[1] = BitConverter.ToInt16(bytes, 0);


			return ipBuffer;
		}
    }
}
