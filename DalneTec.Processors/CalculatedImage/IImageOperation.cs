/*
 * Contract for combining a reference DeciK buffer with a frame, in a chosen operand order, into a
 * returned frame.
 */
using DalneTec.Common.Imaging;
using DalneTec.Common.Enumerations;

namespace DalneTec.Processors.CalculatedImage
{
    public interface IImageOperation
    {
        ImageFrame ProcessImageFrames(ushort[] referenceImageDeciKValues, ImageFrame imageFrame, ImageOperandOrder order);
    }
}
