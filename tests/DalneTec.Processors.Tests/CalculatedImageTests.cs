using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Processors.CalculatedImage;
using Xunit;

namespace DalneTec.Processors.Tests;

/// <summary>
/// ImageOperationManager reads its reference through the file reader, whose metadata holds the
/// WPF-typed device configuration; the subtraction it applies is run here on a reference it would read.
/// </summary>
public class CalculatedImageTests
{
    [Fact]
    public void SubtractionStoresTheDifferenceAbove32000InEitherOrder()
    {
        var live = new ImageFrame(4);
        live.MetaData.FrameWidth = 2;
        live.MetaData.FrameHeight = 2;
        ushort[] values = [13000, 13100, 12900, 13000];
        values.CopyTo(live.FrameData.DeciKValues, 0);
        ushort[] reference = [12000, 12000, 13000, 13000];
        var subtract = new ImageSubtractOperation();

        Assert.Equal(new ushort[] { 33000, 33100, 31900, 32000 },
            subtract.ProcessImageFrames(reference, live, ImageOperandOrder.LiveFrameMinusReference).FrameData.DeciKValues);
        var swapped = subtract.ProcessImageFrames(reference, live, ImageOperandOrder.ReferenceFrameMinusLive);
        Assert.Equal(new ushort[] { 31000, 30900, 32100, 32000 }, swapped.FrameData.DeciKValues);
        Assert.True(swapped.IsRelativeValues);
    }
}
