using DalneTec.Common;
using DalneTec.Common.Settings.ProcessControl;
using DalneTec.Processors.ProcessControl;
using DalneTec.Tags;
using Xunit;

namespace DalneTec.Processors.Tests;

/// <summary>
/// ProcessControlService finds its block types by reflection over the whole assembly, which loads
/// WPF types; the blocks it builds are driven here as the service drives them.
/// </summary>
public class ProcessControlTests
{
    [Fact]
    public void CompareAndAverageBlocksComputeTheirOutputs()
    {
        var tagStore = new TagStore();
        var temperature = new TagId("Plant", "Temperature");
        tagStore.AddTag(temperature, "Temperature", 0.0, 0.0, 1000.0, TagAccess.ReadWrite, TagStatus.DataTag);
        var compareSettings = new ProcessControlBlockSettings { ProcessFunctionType = ProcessFunctionTypes.Compare, InputTagName = temperature.ToString(), OutputTagName = "Hot" };
        compareSettings.ThresholdSettings.Mode = ThresholdModes.IsAbove;
        compareSettings.ThresholdSettings.Level = 100;
        var meanSettings = new ProcessControlBlockSettings { ProcessFunctionType = ProcessFunctionTypes.Averaging, InputTagName = temperature.ToString(), OutputTagName = "Mean" };
        meanSettings.TimeFunctionSettings.AveragerTimeConstant = 500;
        ProcessBlock[] blocks = [new ProcessBlockCompare(compareSettings), new ProcessBlockAverage(meanSettings)];
        foreach (var block in blocks)
        {
            block.SetTagStore(tagStore, new TagCreator(tagStore));
        }
        void Interval(params double[] values)
        {
            foreach (var value in values)
            {
                tagStore.UpdateTag(temperature, value);
                Array.ForEach(blocks, block => block.ProcessNewValue(tagStore.GetTag(temperature)));
            }
            Array.ForEach(blocks, block => block.ProcessTimeInterval());
        }
        var hot = new TagId("Process", "Hot");
        var mean = new TagId("Process", "Mean");

        Interval(150.0);
        Assert.True(tagStore.ReadTagValue<bool>(hot));
        Assert.Equal(150.0, tagStore.ReadTagValue<double>(mean));

        // An interval of at least half the time constant outputs the interval's mean.
        Thread.Sleep(300);
        Interval(130.0, 50.0);
        Assert.False(tagStore.ReadTagValue<bool>(hot));
        Assert.Equal(90.0, tagStore.ReadTagValue<double>(mean));

        // After an invalid input the average starts again from the next interval's mean.
        Interval(double.NaN);
        Interval(50.0);
        Assert.Equal(50.0, tagStore.ReadTagValue<double>(mean));
    }
}
