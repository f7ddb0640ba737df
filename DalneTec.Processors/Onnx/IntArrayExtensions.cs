using System;

namespace DalneTec.Processors.Onnx
{
    /// <summary>
    /// Extension methods for ONNX.
    /// </summary>
    internal static class IntArrayExtensions
    {
        /// <summary>
        /// Converts the array to the long array.
        /// </summary>
        /// <param name="array">Int32 input array.</param>
        /// <returns>Array of int64 values.</returns>
        public static long[] ToLongArray(this int[] array)
        {
            long[] newArray = new long[array.Length];
            for (int i = 0; i < newArray.Length; i++)
            {
                newArray[i] = array[i];
            }
            return newArray;
        }
    }
}
