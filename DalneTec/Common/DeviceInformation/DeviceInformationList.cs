/*
 * A list of DeviceInformation records with lookup by name, serialization that joins each device's
 * string with commas, and a copy made by cloning each item.
 */
using System.Collections.Generic;

namespace DalneTec.Common.DeviceInformation;
public class DeviceInformationList:List<DeviceInformation>
{
    public DeviceInformation this[string name]
    {
        get
        {
            // Returns the first device with an exactly matching name, or null when none matches.
            // Later duplicates cannot be reached this way.
            return Find((DeviceInformation di) => di.Name == name);
        }
    }

    public override string ToString()
    {
        var listStr = string.Empty;
        // Only this method locks on the list itself; the other members and the base List methods
        // take no lock.
        lock (this)
        {
            foreach (var device in this)
            {
                listStr += device.ToString() + ",";
            }
        }
        listStr = listStr.TrimEnd(',');
        return listStr;
    }

    public static DeviceInformationList FromString(string strDeviceInfoList)
    {
        DeviceInformationList deviceInfoList = new DeviceInformationList();
        if (!string.IsNullOrEmpty(strDeviceInfoList))
        {
            // Entries that DeviceInformation.FromString rejects, such as ones with fewer than 16
            // fields, are skipped without notice.
            var aryDeviceInfo = strDeviceInfoList.Split(',');
            foreach(var deviceInfoStr in aryDeviceInfo)
            {
                DeviceInformation deviceInfo = DeviceInformation.FromString(deviceInfoStr);
                if(deviceInfo!=null)
                {
                    deviceInfoList.Add(deviceInfo);
                }
            }
        }
        return deviceInfoList;
    }

    /// <summary>
    /// Each item is cloned, so editing the copy leaves the source records unchanged. A null
    /// argument throws when enumerated.
    /// </summary>
    public static DeviceInformationList FromList(DeviceInformationList deviceInformationList)
    {
        DeviceInformationList deviceInfoList = new DeviceInformationList();
        foreach (var device in deviceInformationList)
        {
            deviceInfoList.Add(device.Clone());
        }

        return deviceInfoList;
    }
}
