/*
 * Produces Count random digital input values, each true or false with equal chance, from a
 * cryptographic random source.
 */
using System.Security.Cryptography;

namespace DalneTec.Devices.IOModules.EmulationData;

public class DigitalInputsGenerator : IDigitalInputsGenerator
{
    public int Count { get; set; }

    public bool[] Values { get; private set; }

    private readonly RandomNumberGenerator _random = RandomNumberGenerator.Create();
    
    public void Generate()
    {
        bool[] values = new bool[Count];
        byte[] bytes = new byte[Count];
        _random.GetBytes(bytes);

        for (var i = 0; i < values.Length; ++i)
        {
            // Uses the top bit of each random byte; a Count of 0 yields an empty array.
            values[i] = (bytes[i] & 0x80) != 0;
        }

        Values = values;
    }
}
