/*
 * Captures the naming and shape details of a YOLO-style ONNX session once, from its input, output
 * and custom metadata, so that callers can size buffers and bind tensors.
 */
using System.Linq;
using Microsoft.ML.OnnxRuntime;

namespace DalneTec.Processors.Onnx;

internal class YoloModelInformation
{
    public string ModelName { get; }
    public string InputName { get; }
    public string[] OutputNames { get; }
    public int[] InputDimensionsArray { get; }
    public int[] SegmentationMapSizeArray { get; }
    public int OutputCategories { get; }
    public bool IsDynamic { get; }

    /// <summary>
    /// Assumes an NCHW input: index 3 is read as width, 2 as height, 1 as channels.
    /// </summary>
    public (int width, int height, int channels) InputDimensions =>
        (InputDimensionsArray[3], InputDimensionsArray[2], InputDimensionsArray[1]);

    /// <summary>
    /// Needs at least two outputs, a four-dimensional second output and a "names" entry in the
    /// custom metadata; without them, indexing throws.
    /// </summary>
    public YoloModelInformation(InferenceSession session)
    {
        ModelName = session.ModelMetadata.GraphName;
        InputName = session.InputNames[0];
        OutputNames = session.OutputNames.ToArray();
        InputDimensionsArray = session.InputMetadata[InputName].Dimensions;
        // Counts comma-separated class names after trimming and dropping empty entries, so "cat,
        // dog,, bird" gives 3.
        OutputCategories = session.ModelMetadata.CustomMetadataMap["names"]
            .Split(',', System.StringSplitOptions.RemoveEmptyEntries | System.StringSplitOptions.TrimEntries)
            .Length;
        // Dimensions 2 and 3 of the second output give the segmentation map size.
        var tmpDimensionsArray = session.OutputMetadata[OutputNames[1]].Dimensions; 
        this.SegmentationMapSizeArray = [tmpDimensionsArray[2], tmpDimensionsArray[3]];
        
        // ONNX Runtime reports symbolic dimensions as -1, so a negative width or height marks an
        // input whose size is only fixed at run time.
        if (InputDimensions.width < 0 || InputDimensions.height < 0)
        {
            IsDynamic = true;
        }
    }
}
