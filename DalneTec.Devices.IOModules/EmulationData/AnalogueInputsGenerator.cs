/*
 * Produces random analogue input values, each spread around its own offset by up to its half
 * range, using a cryptographic random source. Initialise must be called before Generate, and each
 * Generate replaces Values with a fresh array.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using DalneTec.Devices.IOModules.Resources;

namespace DalneTec.Devices.IOModules.EmulationData;

public class AnalogueInputsGenerator : IAnalogueInputsGenerator
{
    public int Count => _offsets?.Length ?? 0;

    public double[] Values { get; private set; }

    private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();

    private double[] _offsets;

    private double[] _halfRanges;

    /// <summary>
    /// The arrays are kept by reference, not copied, so later changes by the caller affect
    /// generated values.
    /// </summary>
    public void Initialise(double[] offsets, double[] halfRanges)
    {
        if (offsets == null)
        {
            throw new ArgumentNullException(nameof(offsets), StringResources.The_offsets_must_be_set);
        }

        if (halfRanges == null)
        {
            throw new ArgumentNullException(nameof(halfRanges), StringResources.The_half_ranges_must_be_set);
        }

        if (offsets.Length != halfRanges.Length)
        {
            throw new ArgumentException(StringResources.The_offsets_and_half_ranges_must_have);
        }

        _offsets = offsets;
        _halfRanges = halfRanges;
    }

    public void Generate()
    {
        double[] values = new double[_offsets.Length];
        short[] shortValues = new short[_offsets.Length];
        Span<byte> bytes = MemoryMarshal.Cast<short, byte>(shortValues.AsSpan());
        _random.GetBytes(bytes);

        for (int i = 0; i < _offsets.Length; i++)
        {
            // A random short lies in -32768 to 32767; dividing by 65536 gives -0.5 to just under
            // 0.5, and doubling the half range maps that to plus or minus the half range. Example:
            // 16384 with half range 10 gives 0.25 × 20 = 5, and adding an offset of 12 gives 17.
            double generator = ((double)shortValues[i] / 65536.0) * 2.0 * _halfRanges[i];
            values[i] = generator + _offsets[i];
        }

        Values = values;
    }
}
