/*
 * Reads the first frame of a stored image file and converts it to deci-K values for use as a
 * subtraction reference. A temperature correction built from the file header feeds a
 * TemperatureLUT made from that frame's emissivity, background and ambient readings. The frame
 * then runs through FrameProcessPipeline with lens correction off, and its deci-K array is
 * returned. The method returns null when no reader could be opened.
 */
using DalneTec.Common.Constant;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.Recording;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Processors.CalculatedImage
{
    static class ReadReferenceImageFrame
    {
        public static ushort[] GetReferenceImageDeciKValues(string referenceImagePath)
        {
            using (IImageFileReader fileReader = ImageFileFactory.OpenRead(referenceImagePath))
            {
                if (fileReader is null)
                {
                    return null;
                }

                var tempCorrection = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(
                    fileReader.Header.CameraType,
                    fileReader.Header.CalLabel1,
                    fileReader.Header.CalLabel2,
                    (int)fileReader.Header.ImageWidth,
                    (int)fileReader.Header.ImageHeight);
                // Emissivity is passed as 1.0 and no digital scaler is applied. The header stores
                // window transmission in thousandths, so 950 becomes 0.95.
                tempCorrection.SetRawInputModifiers(emisInverse: 1.0,
                    windowCorrection: fileReader.Header.WindowTransmission / 1000.0,
                    isAppliedDigitalScaler: false,
                    digitalScaler: 0.000);

                // Read the first frame as reference frame
                ImageFrame firstImageFrame = null;
                fileReader.ReadFrame(0, ref firstImageFrame);

                // Manual background mode makes the LUT use the background temperature recorded in
                // this frame's metadata.
                TemperatureLUT frameLUT = new TemperatureLUT(tempCorrection, firstImageFrame.MetaData.Emissivity, firstImageFrame.MetaData.BgTempC, BackgroundMode.Manual, firstImageFrame.AmbientC);
                ushort[] lut = new ushort[Constants.B2TLUT_SIZE];
                frameLUT.CopyLut(ref lut);
                firstImageFrame.MetaData.FrameLUT = frameLUT;
                FrameProcessPipeline pipeLine = new FrameProcessPipeline();
                pipeLine.FrameLUT = frameLUT;
                CameraSettings running = new CameraSettings()
                {
                    LensCorrectionEnabled = false
                };

                // The frame is converted in place, and its own FrameData then holds the returned
                // deci-K values.
                pipeLine.ProcessImage(firstImageFrame, null, running, null, 0L);
                return firstImageFrame.FrameData.DeciKValues;
            }
        }
    }
}
