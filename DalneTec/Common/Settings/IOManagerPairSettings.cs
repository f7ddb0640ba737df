namespace DalneTec.Common.Settings;

/// <summary>
/// A tag paired with a module channel or a Modbus register.
/// </summary>
public class IOManagerPairSettings
{
    public string TagId { get; set; }
    public string InterfaceId { get; set; }
    public int ChannelId { get; set; }
    public int DataType { get; set; }
    public int Direction { get; set; }
    public double ScalingMinimum { get; set; }
    public double ScalingMaximum { get; set; }
    public int UnitType { get; set; }
    public string Units { get; set; }
    public bool DigitalInvert { get; set; }
    public int ValueScale { get; set; }
}
