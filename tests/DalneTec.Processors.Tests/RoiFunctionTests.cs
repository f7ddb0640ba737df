using DalneTec.Common.Enumerations;
using DalneTec.Common.Settings.ROIFunction;
using DalneTec.Processors.ROIFunctions;
using DalneTec.UI.Wpf.ViewModels.ROIFunctions;
using Xunit;

namespace DalneTec.Processors.Tests;

/// <summary>
/// The anchor and wedge processes a block runs hold WPF-typed ROIs (Point, Rect, Vector), and saving the
/// function list serializes its known WedgeFunctionSetting (WPF Color): moving or measuring the ROI and
/// AddFunction/RemoveFunction/ReplaceFunction are followed through the code; building the blocks from settings, and a replacement that cannot be built, run here.
/// </summary>
public class RoiFunctionTests
{
    private static ROIFunctionBlockSettings Function(ROIFunctionTypes type, FunctionSetting setting) =>
        new() { Id = Guid.NewGuid(), Name = type.ToString(), DeviceName = "Cam1", FunctionType = type, FunctionSetting = setting };

    [Fact]
    public void ServiceCreatesTheBlocksOfItsSettingsThroughTheFactoryOfTheirType()
    {
        var settings = new TestSettings();
        var anchor = Function(ROIFunctionTypes.AnchorBasedRegionTracking, new AnchorBasedRegionTrackingFunctionSetting());
        var wedge = Function(ROIFunctionTypes.Wedge, null);
        settings.ROIFunctionSettings.Functions.AddRange([anchor, wedge]);
        using var service = new ROIFunctionService(settings, [new AnchorFunctionFactory()]);

        var block = Assert.IsType<AnchorDetectionFunction>(Assert.Single(service.GetAllFunctions()));
        Assert.Same(anchor, block.Settings);
        Assert.Same(block, service.GetFunction(anchor.Id));
        Assert.Null(service.GetFunction(wedge.Id));
    }

    [Fact]
    public void ReplacementThatCannotBeBuiltKeepsTheFunctionsBlock()
    {
        var settings = new TestSettings();
        var anchor = Function(ROIFunctionTypes.AnchorBasedRegionTracking, new AnchorBasedRegionTrackingFunctionSetting());
        settings.ROIFunctionSettings.Functions.Add(anchor);
        using var service = new ROIFunctionService(settings, [new AnchorFunctionFactory()]);

        Assert.False(service.ReplaceFunction(anchor.Id, Function(ROIFunctionTypes.Wedge, null)));
        Assert.Same(anchor, service.GetFunction(anchor.Id)?.Settings);
    }

    [Fact]
    public void DisposingTheServiceKeepsTheSavedFunctions()
    {
        var settings = new TestSettings();
        var anchor = Function(ROIFunctionTypes.AnchorBasedRegionTracking, new AnchorBasedRegionTrackingFunctionSetting());
        settings.ROIFunctionSettings.Functions.Add(anchor);

        new ROIFunctionService(settings, [new AnchorFunctionFactory()]).Dispose();

        Assert.Same(anchor, Assert.Single(settings.ROIFunctionSettings.Functions));
    }

    [Fact]
    public void AnchorTrackingSettingKeepsItsIntervalWhenTheIntervalBoxIsCleared()
    {
        var setting = new AnchorBasedRegionTrackingFunctionSetting { UpdateTimeInterval = TimeSpan.FromSeconds(30) };
        var viewModel = new AnchorBasedRegionTrackingSettingViewModel(setting);

        viewModel.UpdateTimeInterval = null;
        Assert.Equal(TimeSpan.FromSeconds(30), setting.UpdateTimeInterval);

        viewModel.UpdateTimeInterval = TimeSpan.FromMinutes(2);
        Assert.Equal(TimeSpan.FromMinutes(2), setting.UpdateTimeInterval);
    }
}
