/*
 * Loads one camera's calibration from either a text label or a binary block into properties that
 * only this class can set. Each public ReadCalibration overload turns the resolution mode into a
 * width and height, checks CameraType, and passes on to a private reader that copies values from
 * the matching parser. A text label is accepted only for CAM2K, and byte data only for CAM2K_UVEXT
 * or SmartEyeNIR; any other type throws InvalidOperationException. The binary reader can switch
 * CameraType to SmartEyeNIR, so a later call on the same instance is checked against the new type.
 */
using System;

using DalneTec.Common.Enumerations;
using DalneTec.Common.TemperatureProcessing;

namespace DalneTec.Devices.Eber.Api;

internal class CalibrationSettings(Cameras cameraType)
{
    private float[] _facLUT;

    public void ReadCalibration(string calibrationLabel, EberResolution resolutionMode)
    {
        var resolution = resolutionMode.Resolution();

        if (CameraType == Cameras.CAM2K)
        {
            ReadNirCalibration(calibrationLabel, resolution.Item1, resolution.Item2);
        }
        else
        {
            throw new InvalidOperationException();
        }
    }

    public void ReadCalibration(byte[] calibrationData, EberResolution resolutionMode)
    {
        var resolution = resolutionMode.Resolution();

        if (CameraType == Cameras.CAM2K_UVEXT || CameraType == Cameras.SmartEyeNIR)
        {
            ReadNir2KCalibration(calibrationData, resolution.Item1, resolution.Item2);
        }
        else
        {
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Starts as the constructor argument; the private setter is what lets ReadNir2KCalibration
    /// switch it.
    /// </summary>
    public Cameras CameraType { get; private set; } = cameraType;
    public string CalibrationLabel { get; private set; }
    public DateTime CalibrationDate { get; private set; }
    public int MinTempC { get; private set; }
    public int MaxTempC { get; private set; }
    public int Gain { get; private set; }
    public int ExposureTime { get; private set; }
    public int MaxExposureDL { get; private set; }
    public int XDataOffset { get; private set; }
    public int YDataOffset { get; private set; }
    public string Fov { get; private set; }
    public float[] SHCoeffs { get; private set; }
    public bool HasThermocoupleAlarm { get; private set; }
    public bool IsImageReversed { get; private set; }
    /// <summary>
    /// Hands out the stored array itself, so changes a caller makes to its elements are seen here
    /// too.
    /// </summary>
    public float[] FacLUT => _facLUT;
    public float[][] LensCorrectionData { get; private set; }

    private void ReadNirCalibration(string calibrationLabel, int width, int height)
    {
        CalibrationLabel = calibrationLabel;

        var calibrationParser = new Ftie1000CalibrationLabelParser();
        // With an empty label only CalibrationLabel is set, and every other property keeps its
        // earlier or default value, so FacLUT stays null on a new instance.
        if (calibrationLabel != string.Empty)
        {
            calibrationParser.ParseCalibrationLabel(calibrationLabel);

            CalibrationDate = calibrationParser.CalibrationDate;
            MinTempC = calibrationParser.TemperatureRangeC[0];
            MaxTempC = calibrationParser.TemperatureRangeC[1];
            Gain = calibrationParser.Gain;
            ExposureTime = 100;
            XDataOffset = 0;
            YDataOffset = 0;
            SHCoeffs = new float[3];

            _facLUT = calibrationParser.CalculateFieldAngleCorrections(width, height);

            // Only this filter sets the flag; any other filter leaves whatever value it already
            // had.
            if (calibrationParser.Filter == Ftie1000ScaleShapeFilters.GreaterThan1pt6)
            {
                HasThermocoupleAlarm = true;
            }
        }
    }

    private void ReadNir2KCalibration(byte[] calibrationData, int width, int height)
    {
        var calibrationParser = new NIR2KCalibrationDataParser();
        CalibrationLabel = calibrationParser.ParseNir2KCalibrationData(calibrationData);

        // A NIR656 block overrides the requested resolution, so the field-angle table and
        // binFactor below use the 656x492 size.
        if (calibrationParser.IsNIR656)
        {
            CameraType = Cameras.SmartEyeNIR;

            var resolution = EberResolution.Resolution656x492.Resolution();
            width = resolution.Item1;
            height = resolution.Item2;
        }

        MinTempC = calibrationParser.TemperatureRangeC[0];
        MaxTempC = calibrationParser.TemperatureRangeC[1];
        Gain = 1;
        ExposureTime = calibrationParser.ExposureTime;
        XDataOffset = calibrationParser.XDataOffset;
        YDataOffset = calibrationParser.YDataOffset;
        Fov = calibrationParser.Fov;
        SHCoeffs = calibrationParser.SHCoeffs;
        _facLUT = calibrationParser.CalculateFieldAngleCorrections(width, height);
        HasThermocoupleAlarm = calibrationParser.IsBorescope;

        MaxExposureDL = calibrationParser.IsBorescope ? 3800 : 3900;

        IsImageReversed = calibrationParser.IsImageReversed;
        CalibrationDate = calibrationParser.CalibrationDate;

        // This is integer division, so a parser Width of 1312 with width 656 gives 2, while 2000
        // with 656 truncates to 3.
        var binFactor = calibrationParser.Width / width;
        // The divisor is the binned pixel size times 0.001: with PixelSize 5 and binFactor 2 it is
        // 0.01, so a LensCorrectFD of 0.5 becomes 50.
        var lensFeedback = (float) (calibrationParser.LensCorrectFD / (calibrationParser.PixelSize * binFactor * 0.001));
        // Row 0 holds the coefficient array and row 1 holds the single feedback value.
        LensCorrectionData = [calibrationParser.LensCorrectCoeff, [lensFeedback]];
    }
}
