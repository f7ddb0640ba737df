namespace DalneTec.Processors.Applications.WedgeProcessor;

public sealed partial class WedgeProcess
{
    /// <summary>
    /// Copies the sampled points at or above the threshold into _hotPointsBuffer, counts them in
    /// _hotPointsCount and gives their lowest and highest temperature (NaN when there are none).
    /// </summary>
    private void BuildHotPoints(ReadOnlySpan<MyPointTemperatureStruct> points, out float minTemperature, out float maxTemperature)
    {
        _hotPointsCount = 0;
        minTemperature = float.NaN;
        maxTemperature = float.NaN;
        foreach (var point in points)
        {
            if (point.Temp < _thresholdCelsius)
            {
                continue;
            }

            _hotPointsBuffer[_hotPointsCount++] = point;
            minTemperature = float.IsNaN(minTemperature) ? point.Temp : Math.Min(minTemperature, point.Temp);
            maxTemperature = float.IsNaN(maxTemperature) ? point.Temp : Math.Max(maxTemperature, point.Temp);
        }
    }
}
