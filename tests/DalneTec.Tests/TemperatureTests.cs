using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using Xunit;

namespace DalneTec.Tests;

public class TemperatureTests
{
    [Fact]
    public void TheBorescopeLutTurnsDeciCelsiusRawValuesIntoTemperatures()
    {
        var correction = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(Cameras.ARCBorescope, "", "", 4, 2);
        var lut = new TemperatureLUT(correction, 1.0, 25, BackgroundMode.Off, 25);

        Assert.Equal(1000.0, lut.GetTemperatureC(10000), 1);
        // Below the start of its scale shape table the temperature stays at the table's 300 °C.
        Assert.Equal(300.0, lut.GetTemperatureC(0), 0);

        // Less emissivity, or less window transmission, means a hotter object for the same raw value.
        Assert.True(new TemperatureLUT(correction, 0.8, 25, BackgroundMode.Off, 25).GetTemperatureC(10000) > 1010);
        correction.SetRawInputModifiers(1.0, 0.5, false, 0);
        Assert.True(new TemperatureLUT(correction, 1.0, 25, BackgroundMode.Off, 25).GetTemperatureC(10000) > 1010);
    }
}
