using System;

namespace DalneTec.Common.TemperatureProcessing.TemperatureCorrections;

/// <summary>
/// A temperature correction whose blackbody brightness comes from a table with one value per
/// temperature step, interpolated linearly between steps and held at the table's ends.
/// </summary>
public abstract class ScaleShapeTableBasedTemperatureCorrection : TemperatureCorrection
{
    private readonly double _minTemperaturedK;
    private readonly double _maxTemperaturedK;
    private readonly double _stepdK;

    /// <summary>
    /// The table's first and last temperatures and its step, all in deci-Kelvin.
    /// </summary>
    protected ScaleShapeTableBasedTemperatureCorrection(double minTemperaturedK, double maxTemperaturedK,
        double stepdK)
    {
        _minTemperaturedK = minTemperaturedK;
        _maxTemperaturedK = maxTemperaturedK;
        _stepdK = stepdK;
    }

    /// <summary>
    /// Brightness at each step from the minimum temperature on, never falling.
    /// </summary>
    protected abstract double[] ScaleshapeTable { get; }

    public override double MinTemperatureC => TemperatureConverter.ConvertDeciKelvinToCelsius((int)_minTemperaturedK);

    public override double MaxTemperatureC => TemperatureConverter.ConvertDeciKelvinToCelsius((int)_maxTemperaturedK);

    protected override double TemperaturedKToBrightness(double temperaturedK)
    {
        var table = ScaleshapeTable;
        var position = Math.Clamp((temperaturedK - _minTemperaturedK) / _stepdK, 0, table.Length - 1);
        var index = Math.Min((int)position, table.Length - 2);
        return table[index] + (position - index) * (table[index + 1] - table[index]);
    }

    protected override double BrightnessToTemperaturedK(double brightness)
    {
        var table = ScaleshapeTable;
        if (brightness <= table[0])
            return _minTemperaturedK;
        if (brightness >= table[^1])
            return _maxTemperaturedK;

        // The last step whose brightness is not above the given one.
        var index = Array.BinarySearch(table, brightness);
        if (index < 0)
            index = ~index - 1;
        while (index < table.Length - 1 && table[index + 1] <= brightness)
            index++;

        var fraction = (brightness - table[index]) / (table[index + 1] - table[index]);
        return _minTemperaturedK + (index + fraction) * _stepdK;
    }
}
