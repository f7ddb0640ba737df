/*
 * Adapts the YOLO ONNX engine to the ISegmenter interface so that it segments only the Batch class
 * of a thermal frame. The frame's temperature range is converted to decikelvin, the caller's mask
 * buffer is handed to the engine as its segment map, and ProcessFrame fills that buffer in. The
 * output size comes from the model's input dimensions, not from the image.
 */
using DalneTec.Common;
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings.Glass;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Processors.Applications.Glass;
using DalneTec.Processors.Onnx;
using System;
using System.Drawing;

namespace Applications.Glass
{
    internal sealed class YoloBatchSegmenter : YoloOnnxEngine, ISegmenter
    {
        public YoloBatchSegmenter(string ModelFileName) : base(ModelFileName)
        {}

        /// <summary>
        /// Class indices in the model output; NumClasses is the count of the three classes above
        /// it.
        /// </summary>
        private enum ModelSegmentIndex
        {
            Batch = 0,
            Flame = 1,
            MeltedGlass = 2,
            NumClasses = 3
        }

        #region ISegmenter Members

        /// <summary>
        /// The image size arguments are ignored; the mask size is always the model's input width
        /// and height.
        /// </summary>
        public (int, int) GetOutputSize(int imageWidth, int imageHeight)
        {
            var xdim = ModelInformation.InputDimensions.Item1;
            var ydim = ModelInformation.InputDimensions.Item2;
            return new ValueTuple<int, int>(xdim, ydim);
        }

        /// <summary>
        /// Nothing is set up here, and the method always reports success.
        /// </summary>
        public bool InitializeSegmenter(int imageWidth, int imageHeight, GlassFurnaceSettings furnaceSettings)
        {

            return true;
        }

        public void SegmentBatch(ImageFrame inputFrame, byte[] maskMap, float segmentConfidence)
        {

            var minTempDk = TemperatureConverter.ConvertCelsiusToDeciKelvin(inputFrame.MetaData.MinTempC);
            var maxTempDk = TemperatureConverter.ConvertCelsiusToDeciKelvin(inputFrame.MetaData.MaxTempC);
            // The engine writes its results into the caller's buffer, which must therefore match
            // the size returned by GetOutputSize.
            _segmentMap = maskMap;
            // The two fixed values and the caller's confidence go to the engine unchanged, and
            // only the Batch class index is requested.
            ProcessFrame(inputFrame, minTempDk, maxTempDk, 0.45f, 0.25f, segmentConfidence, new int[] { (int)ModelSegmentIndex.Batch });
        }



        #endregion ISegmenter Members

        public void SettingInputMappingPoints(System.Drawing.PointF[] inputpoints)
        {

        }
    }
}
