/*
 * Holds one camera tag's definition as an immutable set of values: its identity, text-typed value
 * and limits, access settings, visibility flags and the names of its getter and setter methods.
 * The constructor stores each argument unchanged and without checks.
 */
using DalneTec.Tags;
using DalneTec.Common;

namespace DalneTec.Devices.Api.Level2;

public class CameraDeviceTag
{
    /// <summary>
    /// dataPairVisible is the only optional argument, and callers that omit it get true.
    /// </summary>
    public CameraDeviceTag(TagId tagId, string description, string dataType, string value, string minValue, string maxValue, TagStatus status, TagAccess accessLevel, TagUserLevel userLevel, bool opcVisible, bool loggingVisible, string getMethodName, string setMethodName, bool dataPairVisible = true)
    {
        TagId = tagId;
        Description = description;
        DataType = dataType;
        Value = value;
        MinValue = minValue;
        MaxValue = maxValue;
        Status = status;
        AccessLevel = accessLevel;
        UserLevel = userLevel;
        OpcVisible = opcVisible;
        LoggingVisible = loggingVisible;
        GetMethodName = getMethodName;
        SetMethodName = setMethodName;
        DataPairVisible = dataPairVisible;
    }
    public TagId TagId { get; }
    public string Description { get; }
    public string DataType { get; }
    /// <summary>
    /// Value, MinValue and MaxValue are kept as strings, so any parsing against DataType is left to
    /// the code that reads them.
    /// </summary>
    public string Value { get; }
    public string MinValue { get; }
    public string MaxValue {get; }
    public TagStatus Status { get; }
    public TagAccess AccessLevel { get; }
    public TagUserLevel UserLevel { get; }
    public bool OpcVisible { get; }
    public bool LoggingVisible { get; }
    /// <summary>
    /// Only the method names are stored here, and nothing in this class calls them.
    /// </summary>
    public string GetMethodName { get; }
    public string SetMethodName { get; }
    public bool DataPairVisible { get; }
}
