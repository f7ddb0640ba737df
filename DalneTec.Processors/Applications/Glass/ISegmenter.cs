/*
 * Contract for a disposable segmenter: it is initialised for an image size and furnace settings,
 * takes input mapping points, reports its output size, and segments frames given a mask buffer and
 * a confidence value.
 */
using DalneTec.Common.Imaging;
using DalneTec.Common.Settings.Glass;
using System;
using System.Drawing;

namespace DalneTec.Processors.Applications.Glass
{
    public interface ISegmenter:IDisposable
    {
        bool InitializeSegmenter(int imageWidth, int imageHeight, GlassFurnaceSettings furnaceSettings);
        void SettingInputMappingPoints(PointF[] inputpoints);
        (int, int) GetOutputSize(int imageWidth, int imageHeight);
        void SegmentBatch(ImageFrame inputFrame,  byte[] maskMap,float segmentConfidence);
    } 
}
