/*
 * Immutable pairing of a frame pixel position with its Celsius temperature.
 */
using System.Windows;

namespace DalneTec.Processors.Applications.WedgeProcessor;

public readonly struct MyPointTemperatureStruct(Point point, float temp)
{
    public Point Point { get; } = point;
    public float Temp { get; } = temp;
}
