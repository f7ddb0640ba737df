/*
 * Maps numeric values onto a palette of packed ARGB integers and builds those palettes. An
 * instance scales a value linearly between Minimum and Maximum onto an index into ColorArray,
 * clamping at both ends, and can unpack the entry into a Color. The static CreatePalette methods
 * interpolate between colour stops through GenerateStoppedRange or GenerateStoppedRange6, both
 * built on InterpolateColors, and CreateThumbnailPalette stretches one such palette over the 65536
 * values of a 16-bit range.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DalneTec.Common;
using DalneTec.Common.Enumerations;

namespace DalneTec.Devices.Api.Level2
{
    /// <summary>
    /// Maps values onto a table of colours.
    /// </summary>
    public class ColorTable
    {
        #region Private Members
        /// <summary>
        /// Each entry packs alpha, red, green and blue bytes from high to low, so opaque entries
        /// are negative ints.
        /// </summary>
        private int[] _colorArray;
        private double _minimum;
        private double _maximum;
        /// <summary>
        /// Only read by ToString in this class; the palette builders do not set it.
        /// </summary>
        private ColorPalettes _paletteIdentifier;
        private bool _isInverted;
        #endregion Private Members

        #region Public Properties
        public int[] ColorArray
        {
            get
            {
                return _colorArray;
            }
            set
            {
                _colorArray = value;
            }
        }
        /// <summary>
        /// Reads and writes the palette array directly, without the clamping done by
        /// ConvertToColorInt32.
        /// </summary>
        public int this[int index]
        {
            get { return _colorArray[index]; }
            set { _colorArray[index] = value; }
        }

        public double Minimum
        {
            get
            {
                return _minimum;
            }
            set
            {
                _minimum = value;
            }
        }
        public double Maximum
        {
            get
            {
                return _maximum;
            }
            set
            {
                _maximum = value;
            }
        }

        public ColorPalettes PaletteIdentifier
        {
            get
            {
                return _paletteIdentifier;
            }
            set
            {
                _paletteIdentifier = value;
            }
        }
        public bool IsInverted
        {
            get
            {
                return _isInverted;
            }
            set
            {
                _isInverted = value;
            }
        }
        #endregion Public Properties

        #region Constructor
        /// <summary>
        /// Being private, this constructor can only be called from inside the class.
        /// </summary>
        private ColorTable(int entries)
        {
            _colorArray = new int[entries];
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Converts a value into a color within this color table
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The color corresponding to the given value</returns>
        public Color ConvertToColor(double value)
        {
            int colorValue = ConvertToColorInt32(value);

            // Each byte is taken by shifting the packed value down and truncating to a byte, alpha
            // from the top byte and blue from the lowest.
            int a = (int)(byte)((uint)colorValue >> 24);
            int r = (int)(byte)((uint)colorValue >> 16);
            int g = (int)(byte)((uint)colorValue >> 8);
            int b = (int)(byte)((uint)colorValue >> 0);

            return Color.FromArgb(a, r, g, b);
        }
        /// <summary>
        /// Converts a value into the color table entry, wrapped in an signed 32bit integer
        /// </summary>
        /// <param name="value">The value to convert</param>
        /// <returns>The color table entry corresponding to the given value, wrapped in an signed 32bit integer</returns>
        public int ConvertToColorInt32(double value)
        {
            // The value's position between Minimum and Maximum is scaled to the array length and
            // rounded by adding 0.5 before truncation: with Minimum 0, Maximum 100 and 1024
            // entries, 50 gives 512.5, truncated to 512, while 100 gives 1024 and is clamped to
            // 1023.
            int index = (int)((double)((value - Minimum) / (Maximum - Minimum) * ColorArray.Length) + 0.5);
            if (index < 0)
                index = 0;
            else if (index > (ColorArray.Length - 1))
                index = (ColorArray.Length - 1);
            return this[index];
        }
        /// <summary>
        /// Converts an array of values into the corresponding color array
        /// </summary>
        /// <param name="values">The values to convert</param>
        /// <returns>The color array defined by the given array of values</returns>
        public Color[] ConvertToColorArray(double[] values)
        {
            // A null input returns null rather than an empty array.
            Color[] colorArray = null;
            if (values != null)
            {
                colorArray = new Color[values.Length];
                for (int i = 0; i < values.Length; i++)
                    colorArray[i] = ConvertToColor(values[i]);
            }
            return colorArray;
        }
        /// <summary>
        /// Converts an array of values into the corresponding array of color table entries, wrapped in an signed 32bit integer
        /// </summary>
        /// <param name="values">The values to convert</param>
        /// <returns>The corresponding array of color table entries, wrapped in an signed 32bit integer</returns>
        public int[] ConvertToColorInt32Array(double[] values)
        {
            int[] colorInt32Array = null;
            if (values != null)
            {
                colorInt32Array = new int[values.Length];
                for (int i = 0; i < values.Length; i++)
                    colorInt32Array[i] = ConvertToColorInt32(values[i]);
            }
            return colorInt32Array;
        }
        #endregion Public Methods

        #region Color Table Generation
        public override string ToString()
        {
            return (PaletteIdentifier.ToString());
        }
        #endregion Color Table Generation

        #region Static Explicit Settings
        /// <summary>
        /// Only index 5 uses the split arguments; any index outside 0 to 6 gives the same palette
        /// as index 1.
        /// </summary>
        public static int[] CreatePalette(int index, bool inv, int topSplit, int midSplit)
        {
            switch (index)
            {
                case 0:
                    return CreatePalette1(inv);
                case 1:
                    return CreatePalette2(inv);
                case 2:
                    return CreatePalette3(inv);
                case 3:
                    return CreatePalette4(inv);
                case 4:
                    return CreatePalette5(inv);
                case 5:
                    return CreatePalette6(inv, topSplit, midSplit);
                case 6:
                    return CreatePalette7(inv); 
                default:
                    return CreatePalette2(inv);
            }
        }
        public static int[] CreatePalette1(bool inv)
        {
            if (inv)
            {
                // A 256-entry grey ramp; inverting only swaps its ends.
                return InterpolateColors(Color.White, Color.Black, 256, 1).ToArray();
            }
            else
            {
                return InterpolateColors(Color.Black, Color.White, 256, 1).ToArray();
            }
        }
        public static int[] CreatePalette2(bool inv)
        {
            List<Color> ranges = new List<Color>
            {
                Color.Black,
                Color.Blue,
                Color.Purple,
                Color.Red,
                Color.Orange,
                Color.Yellow,
                Color.White
            };
            if (inv)
            {
                ranges.Reverse();
            }
            // Seven stops and 1024 requested entries give 1024 / 7 = 146 entries for each of six
            // segments, so the array holds 876 entries.
            return GenerateStoppedRange(ranges, 1024, 1).ToArray();
        }
        public static int[] CreatePalette3(bool inv)
        {
            List<Color> ranges = new List<Color>
            {
                Color.Black,
                Color.Purple,
                Color.Blue,
                Color.Green,
                Color.GreenYellow,
                Color.Yellow,
                Color.Orange,
                Color.Red,
                Color.White
            };
            if (inv)
            {
                ranges.Reverse();
            }
            // Nine stops give 113 entries for each of eight segments, 904 in all.
            return GenerateStoppedRange(ranges, 1024, 1).ToArray();
        }
        public static int[] CreatePalette4(bool inv)
        {
            List<Color> ranges = new List<Color>
            {
                Color.Black,
                Color.Red,
                Color.Orange,
                Color.Yellow,
                Color.White
            };
            if (inv)
            {
                ranges.Reverse();
            }
            // Five stops give 204 entries for each of four segments, 816 in all.
            return GenerateStoppedRange(ranges, 1024, 1).ToArray();
        }
        public static int[] CreatePalette5(bool inv)
        {
            List<Color> ranges = new List<Color>
            {
                Color.Black,
                Color.Blue,
                Color.Cyan,
                Color.DarkGreen,
                Color.Green,
                Color.GreenYellow,
                Color.Yellow,
                Color.Orange,
                Color.DarkRed,
                Color.Red,
                Color.White
            };
            if (inv)
            {
                ranges.Reverse();
            }
            // Eleven stops give 90 entries per segment; a hold count of 10 writes every tenth
            // interpolated colour ten times, so each segment has 9 distinct colours and the array
            // holds 900 entries.
            return GenerateStoppedRange(ranges, 1000, 10).ToArray();
        }
        public static int[] CreatePalette6(bool inv, int topSplit, int midSplit)
        {
            List<Color> ranges1 = new List<Color>
            {
                Color.Black,
                Color.White
            };
            List<Color> ranges2 = new List<Color>
            {
                Color.Red,
                Color.Orange,
                Color.Yellow,
                Color.White
            };
            if (inv)
            {
                ranges1.Reverse();
                ranges2.Reverse();
            }
            // The first list becomes a full-size grey ramp and the second a red-to-white ramp,
            // which GenerateStoppedRange6 splices into the grey one at the split points.
            return GenerateStoppedRange6(ranges1, ranges2, inv, topSplit, midSplit, 256, 1).ToArray();
        }
        public static int[] CreatePalette7(bool inv)
        {
            List<Color> ranges = new List<Color>
            {
                Color.Purple,
                Color.Blue,
                Color.Black,
                Color.Red,
                Color.Yellow,
            };
            if (inv)
            {
                ranges.Reverse();
            }
            // Black is the middle stop, so this palette runs from purple and blue through black to
            // red and yellow; five stops give 816 entries.
            return GenerateStoppedRange(ranges, 1024, 1).ToArray();
        }

        private static List<int> GenerateStoppedRange(List<Color> ranges, int size, int holdCount = 1)
        {
            List<int> target = new List<int>();
            // Integer division drops the remainder, and one slice is allotted per stop although
            // only Count - 1 segments are produced, so the result is shorter than size.
            int rangeDiv = size / ranges.Count;
            for (int i = 0; i < ranges.Count - 1; i++)
            {
                target.AddRange(InterpolateColors(ranges[i], ranges[i + 1], rangeDiv, holdCount));
            }
            return target;
        }
        private static List<int> GenerateStoppedRange6(List<Color> ranges1, List<Color> ranges2, bool inv, int topSplit, int midSplit, int size, int holdCount = 1)
        {
            List<int> target = new List<int>();
            List<int> target2 = new List<int>();
            List<int> tempList = null;
            for (int i = 0; i < ranges1.Count - 1; i++)
            {
                // Each segment of the first list is built at the full size, so with two stops the
                // grey ramp alone fills size entries.
                target.AddRange(InterpolateColors(ranges1[i], ranges1[i + 1], size, holdCount));
            }
            // The coloured ramp covers the part above midSplit when not inverted and the first
            // topSplit entries when inverted; with size 256, midSplit 64 and four stops, (256 -
            // 64) / 3 gives 64 entries per segment, 192 in all.
            int rangeDiv = (inv ? topSplit : size - midSplit) / (ranges2.Count - 1);
            for (int j = 0; j < ranges2.Count - 1; j++)
            {
                target2.AddRange(InterpolateColors(ranges2[j], ranges2[j + 1], rangeDiv, holdCount));
            }
            if (inv)
            {
                // The first midSplit entries of the inverted grey ramp are saved so they can be
                // put back in front afterwards.
                if (midSplit > 0)
                {
                    tempList = target.GetRange(0, midSplit);
                }
                if (topSplit < size)
                {
                    target.RemoveRange(0, target2.Count);
                    target.InsertRange(0, target2);
                }
                else
                {
                    // When topSplit reaches size, the grey ramp is dropped and only the coloured
                    // ramp remains.
                    target.Clear();
                    target.AddRange(target2);
                }
            }
            else
            {
                if (topSplit < size)
                {
                    // The grey entries from topSplit to the end are saved so they can later
                    // replace the top of the coloured ramp.
                    tempList = target.GetRange(topSplit, size - topSplit);
                }
                // Replaces the grey entries from midSplit onward with the coloured ramp: with size
                // 256 and midSplit 64, entries 0 to 63 stay grey and 64 to 255 run from red
                // towards white.
                target.RemoveRange(midSplit, target2.Count);
                target.InsertRange(midSplit, target2);
            }
            // Putting the saved grey slice back keeps the length unchanged: with topSplit 200 and
            // not inverted, the last 56 entries return to grey.
            if (tempList != null)
            {
                if (inv)
                {
                    target.RemoveRange(0, tempList.Count);
                    target.InsertRange(0, tempList);
                }
                else
                {
                    target.RemoveRange(size - tempList.Count, tempList.Count);
                    target.AddRange(tempList);
                }
            }
            return target;
        }
        private static List<int> InterpolateColors(Color minColor, Color maxColor, int size, int holdCount = 1)
        {
            int endR = maxColor.R;
            int startR = minColor.R;
            int endG = maxColor.G;
            int startG = minColor.G;
            int endB = maxColor.B;
            int startB = minColor.B;
            List<int> target = new List<int>(size);
            // Stepping by holdCount and writing each colour holdCount times keeps the count near
            // size; when size is not a multiple of holdCount, the list grows to the next multiple.
            for (int i = 0; i < size; i += holdCount)
            {
                for (int x = 0; x < holdCount; x++)
                {
                    // Integer arithmetic with i always below size means the end colour is never
                    // reached: a 256-entry black-to-white ramp ends at 254, 254, 254.
                    int red = startR + ((endR - startR) * i / size);
                    int green = startG + ((endG - startG) * i / size);
                    int blue = startB + ((endB - startB) * i / size);
                    // The alpha byte is forced to 0xFF, so every generated entry is opaque.
                    target.Add((int)(0xFF000000 | (uint)(red << 16) | (uint)(green << 8) | (uint)blue));
                }
            }
            return target;
        }

        /// <summary>
        /// Generates a color palette suitable for analysis and preview on a 16-bit data range
        /// </summary>
        /// <param name="selectedPalette"></param>
        /// <param name="min"></param>
        /// <param name="max"></param>
        /// <returns></returns>
        public static unsafe int[] CreateThumbnailPalette(int selectedPalette, int min, int max)
        {
            int[] paletteValues = new int[65536];
            try
            {
                // The split values 256 and 64 only affect palette index 5.
                int[] temp = ColorTable.CreatePalette(selectedPalette, false, 256, 64);

                // min is raised to 0 and max lowered to 65535 before the pointer writes.
                if (min < 0)
                    min = 0;
                if (max >= paletteValues.Length)
                    max = paletteValues.Length - 1;

                // The fixed statements pin both arrays so the garbage collector cannot move them
                // while they are written through pointers; the uint view lets 0xFFFFFFFF be stored
                // without a cast.
                fixed (int* tmpValues = &paletteValues[0])
                {
                    uint* castedTemp = (uint*)tmpValues;
                    fixed (int* srcValues = &temp[0])
                    {
                        // Values below min map to 0, a fully transparent black, and values from
                        // max through 65534 map to opaque white.
                        for (int i = 0; i < min; i++)
                            tmpValues[i] = 0;
                        for (int i = max; i < 65535; i++)
                            castedTemp[i] = 0xFFFFFFFF;
                        // div is how far one 16-bit step advances through the palette: index 1 has
                        // 876 entries, so min 1000 and max 3000 give 0.438, and value 2000 reads
                        // roughly entry 438.
                        double div = (double)temp.Length / (double)(max - min);
                        double idx = 0;

                        for (int i = min; i < max; i++)
                        {
                            tmpValues[i] = srcValues[(int)idx];
                            idx += div;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Errors are logged rather than thrown, and the array is returned with whatever
                // part was already filled.
                ErrorLogService.Error(typeof(ColorTable), "Error generating thumbnail palette", e, nameof(CreateThumbnailPalette));
            }
            return paletteValues;
        }
        #endregion Static Explicit Settings
    }
}
