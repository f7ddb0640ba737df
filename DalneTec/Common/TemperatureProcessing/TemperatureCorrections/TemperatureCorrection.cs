using System;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

/// <summary>
/// Turns an instrument's raw values into object temperatures through blackbody brightness. The raw
/// input modifiers say what the instrument applied before making its raw values (emissivity,
/// window transmission and background), and are undone before the object's own emissivity and
/// background are applied.
/// </summary>
public abstract class TemperatureCorrection
{
    private const double KelvinZeroDeciK = 2731.5;

    /// <summary>
    /// The unit of the instrument's raw values.
    /// </summary>
    public abstract RawDataTypes RawDataType { get; }

    public abstract double MinTemperatureC { get; }

    public abstract double MaxTemperatureC { get; }

    public double RawEmissivity { get; private set; } = 1.0;

    public double RawWindowCorrection { get; private set; } = 1.0;

    public bool RawIsBackgroundCorrected { get; private set; }

    public double RawBackgroundTemperatureC { get; private set; }

    public double RawBackgroundTemperaturedK => RawBackgroundTemperatureC * 10 + KelvinZeroDeciK;

    /// <summary>
    /// Sets what the instrument applied to its raw values: the emissivity, the window
    /// transmission (1 for none), and the background temperature in Celsius if it corrected for it.
    /// </summary>
    public void SetRawInputModifiers(double emisInverse, double windowCorrection, bool isAppliedDigitalScaler,
        double digitalScaler)
    {
        RawEmissivity = emisInverse;
        RawWindowCorrection = windowCorrection;
        RawIsBackgroundCorrected = isAppliedDigitalScaler;
        RawBackgroundTemperatureC = digitalScaler;
    }

    /// <summary>
    /// The object temperature in deci-Kelvin for a raw value, seen with the given emissivity
    /// through a window of the given transmission. With the background mode off or disabled no
    /// background is corrected; the internal and ambient modes take the ambient temperature as the
    /// background, the other modes the background temperature.
    /// </summary>
    public ushort RawToTemperaturedK(int rawValue, double emissivity, double backgroundTemperaturedK,
        BackgroundMode backgroundMode, double ambientTemperaturedK, double transmission)
    {
        // The brightness that reached the instrument, before its own corrections.
        var brightness = RawEmissivity * RawToBrightness(rawValue);
        if (RawIsBackgroundCorrected)
            brightness += (1 - RawEmissivity) * TemperaturedKToBrightness(RawBackgroundTemperaturedK);
        brightness /= RawWindowCorrection * transmission;

        double? backgrounddK = backgroundMode switch
        {
            BackgroundMode.Off or BackgroundMode.Disabled => null,
            BackgroundMode.Internal or BackgroundMode.AutoWithAmbient or BackgroundMode.UseAmbientAsBackground => ambientTemperaturedK,
            _ => backgroundTemperaturedK
        };
        if (backgrounddK.HasValue)
            brightness -= (1 - emissivity) * TemperaturedKToBrightness(backgrounddK.Value);

        return (ushort)Math.Clamp(Math.Round(BrightnessToTemperaturedK(brightness / emissivity)), 0, ushort.MaxValue);
    }

    /// <summary>
    /// Calculates blackbody brightness matching the specified raw value.
    /// </summary>
    /// <summary>
    /// The blackbody brightness (scale shape) of a temperature in deg C, and the temperature of
    /// a brightness.
    /// </summary>
    public ulong TemperatureToScaleShape(double temperatureC) =>
        (ulong)Math.Round(TemperaturedKToBrightness(temperatureC * 10 + KelvinZeroDeciK));

    public double ScaleShapeToTemperature(ulong scaleShape) => (BrightnessToTemperaturedK(scaleShape) - KelvinZeroDeciK) / 10;

    internal abstract double RawToBrightness(int rawValue);

    protected abstract double TemperaturedKToBrightness(double temperaturedK);

    protected abstract double BrightnessToTemperaturedK(double brightness);
}
