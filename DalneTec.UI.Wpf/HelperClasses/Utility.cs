/*
 * Extension helpers for classifying numeric types, finding an item's position in any sequence, and
 * mapping a file path's extension to an image export format.
 */
using System.Collections.Generic;
using System.IO;
using System;
using DalneTec.UI.Wpf.Enums;
using DalneTec.Tags;

namespace DalneTec.UI.Wpf.HelperClasses;

public static class Utility
{
    // Sets to track numeric types
    private static readonly HashSet<Type> _floatTypes = [
        typeof(float),
        typeof(double),
        typeof(decimal),
        typeof(TimedDouble)
    ];
    /// <summary>
    /// Checks are exact type matches, so a nullable int or a char is not counted as an integer.
    /// </summary>
    private static readonly HashSet<Type> _integerTypes = [
        typeof(sbyte),
        typeof(int),
        typeof(short),
        typeof(long),
        typeof(byte),
        typeof(uint),
        typeof(ushort),
        typeof(ulong)
    ];

    // Type checking methods
    public static bool IsFloat(this Type type) => _floatTypes.Contains(type);
    public static bool IsInteger(this Type type) => _integerTypes.Contains(type);

    /// <summary>
    /// Scans in order and returns the zero-based index of the first match, or -1 if there is none;
    /// for example, searching a, b, a for a returns 0. A null comparer falls back to the type's
    /// default equality.
    /// </summary>
    public static int IndexOf<T>(this IEnumerable<T> enumerable, T element, IEqualityComparer<T>? comparer = null)
    {
        var index = 0;
        var defaultComparer = comparer ?? EqualityComparer<T>.Default;

        foreach (var value in enumerable)
        {
            if (defaultComparer.Equals(value, element))
                return index;

            index++;
        }

        return -1;
    }

    public static FrameImageFormat GetFrameImageFormat(string filePath)
    {
        // The extension keeps its dot and is compared ignoring case, so shot.JPEG maps to JPEG. An
        // unknown or missing extension falls back to PNG.
        var extension = Path.GetExtension(filePath);
        if (extension.Equals(".png", StringComparison.InvariantCultureIgnoreCase))
        {
            return FrameImageFormat.PNG;
        }
        else if (extension.Equals(".bmp", StringComparison.InvariantCultureIgnoreCase))
        {
            return FrameImageFormat.BMP;
        }
        else if (extension.Equals(".jpg", StringComparison.InvariantCultureIgnoreCase) 
            || extension.Equals(".jpeg", StringComparison.InvariantCultureIgnoreCase))
        {
            return FrameImageFormat.JPEG;
        }
        else if (extension.Equals(".csv", StringComparison.InvariantCultureIgnoreCase))
        {
            return FrameImageFormat.CSV;
        }
        else if (extension.Equals(".imgx", StringComparison.InvariantCultureIgnoreCase))
        {
            return FrameImageFormat.IMGX;
        }
        else
        {
            return FrameImageFormat.PNG;
        }
    }
}
