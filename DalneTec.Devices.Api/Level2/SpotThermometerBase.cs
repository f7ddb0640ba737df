/*
 * Abstract Device subtype declaring, without implementing, what a spot thermometer driver must
 * provide. It pairs Get/Set methods for response time, network address, emissivity, peak-pick,
 * averaging, LED, output range and mode flags, and adds read-only queries for temperatures,
 * calibration and hardware revision. It also offers two ways to fetch a JPEG image. Derived
 * classes supply all behaviour; the base holds only the TagIds map.
 */
using System.Collections.ObjectModel;
using System.IO;
using DalneTec.Common;
using DalneTec.Devices.Api.Level1;

namespace DalneTec.Devices.Api.Level2;

public abstract class SpotThermometerBase : Device
{
    /// <summary>
    /// Values returned by GetSpotHardwareRevision; None is the enum's default value, 0.
    /// </summary>
    public enum SpotHardwareRevisions
    {
        None,
        V1,
        V2,
        SpotPlus,
        Ratio
    }

    /// <summary>
    /// Callback for PerformSpotPlusImageGet. Span&lt;byte&gt; is a ref struct, so a handler cannot
    /// keep the span after it returns and must copy the bytes, for example with ToArray, to use
    /// them later.
    /// </summary>
    public delegate void ImageGotDelegate(bool success, Span<byte> jpgSpan);

    protected SpotThermometerBase() {}

    /// <summary>
    /// Maps each register parameter to its tag id. Nothing in this class assigns it, so it stays
    /// null until a derived class sets it through the protected setter.
    /// </summary>
    public ReadOnlyDictionary<SpotThermometerEnumerations.SpotRegisterParam, TagId> TagIds { get; protected set; }

    public abstract void SetResponseTime(short responseTime);

    public abstract short GetResponseTime();

    public abstract void SetIsStaticIP(bool DHCP);

    public abstract bool GetIsStaticIP();

    public abstract void SetIPAddress(string IPAddress);

    public abstract string GetCurrentIPAddress();

    public abstract string GetDefaultIPAddress();

    public abstract double GetEmissivity1();

    public abstract void SetEmissivity1(double emissivity);

    public abstract double GetEmissivity2();

    public abstract void SetEmissivity2(double emissivity);

    public abstract double GetNonGreyness();

    public abstract void SetBackgroundTemp(short temp);

    public abstract short GetBackgroundTemp();

    public abstract void SetPeakPickerModeFlag(bool bPeakPickMode);

    public abstract bool GetPeakPickerModeFlag();

    public abstract void SetAveragerTime(short averagerTime);

    public abstract short GetAveragerTime();

    public abstract void SetPeakPickThreshold(short peakPickThreshold);

    public abstract short GetPeakPickThreshold();

    public abstract void SetPeakPickOnDelay(short peakPickOnDelay);

    public abstract short GetPeakPickOnDelay();

    public abstract void SetPeakPickOffDelay(short peakPickOffDelay);

    public abstract short GetPeakPickOffDelay();

    public abstract void SetPeakPickDecayTime(short peakPickDecayTime);

    public abstract short GetPeakPickDecayTime();

    public abstract void SetTrackHoldFlag(bool bHold);

    public abstract bool GetTrackHoldFlag();

    public abstract void SetRawDataOutFlag(bool bRawDataOutFlag);

    public abstract bool GetRawDataOutFlag();

    public abstract void SetCalCurrentOutFlag(bool mode);

    public abstract bool GetCalCurrentOutFlag();

    public abstract bool GetContactModeFlag();

    public abstract void SetContactModeFlag(bool bMode);

    public abstract bool GetOutputModeFlag();

    public abstract void SetOutputModeFlag(bool bMode);

    public abstract void SetLEDState(bool bState);

    public abstract bool GetLEDState();

    public abstract void SetLEDFlashRate(short ledFlashRate);

    public abstract short GetLEDFlashRate();

    public abstract string GetTemperatureUnits();

    public abstract void SetTemperatureUnits(string unit);

    public abstract short GetOutputRangeMax();

    public abstract void SetOutputRangeMax(short outputMax);

    public abstract short GetOutputRangeMin();

    public abstract void SetOutputRangeMin(short outputMax);

    public abstract bool GetPeakOrValleyFlag();

    public abstract void SetPeakOrValleyFlag(bool bIsVP);

    public abstract bool GetUsePeakPickFlag();

    public abstract void SetUsePeakPickFlag(bool bIsPP);

    public abstract bool GetUseModeMasterFlag();

    public abstract void SetUseModeMasterFlag(bool bIsMM);

    public abstract bool GetUseAverageFlag();

    public abstract void SetUseAverageFlag(bool bApplyAnalog);

    public abstract short GetCalDate();

    public abstract string GetCalLabel();

    public abstract double GetTemperature();

    public abstract double GetAmbientTemperature();

    public abstract short GetTemperatureRangeMin();

    public abstract short GetTemperatureRangeMax();

    public abstract void SetPassword(string password);

    public abstract string GetPassword();

    public abstract SpotHardwareRevisions GetSpotHardwareRevision();

    public abstract Task<Stream> RequestJPEGAsync();

    /// <summary>
    /// Returns an unnamed pair, so callers depend on element order.
    /// </summary>
    public abstract (int, int) GetCamXY();

    /// <summary>
    /// The buffer is passed by ref, so an implementation may replace the caller's array, for
    /// example with a larger one; success and the image bytes are delivered through callback.
    /// </summary>
    public abstract void PerformSpotPlusImageGet(ref byte[] jpgBuffer, ImageGotDelegate callback);
}
