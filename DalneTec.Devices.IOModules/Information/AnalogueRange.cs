namespace DalneTec.Devices.IOModules.Information;

/// <summary>
/// The span of an analogue channel, such as 4 to 20 mA.
/// </summary>
public class AnalogueRange
{
    public AnalogueRange(double minimum, double maximum, string units)
    {
        Minimum = minimum;
        Maximum = maximum;
        Units = units;
    }

    public double Minimum { get; }

    public double Maximum { get; }

    public double Range => Maximum - Minimum;

    public string Units { get; }

    public override string ToString() => $"{Minimum}-{Maximum}{Units}";
}
