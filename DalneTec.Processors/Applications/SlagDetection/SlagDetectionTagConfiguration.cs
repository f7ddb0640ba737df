/*
 * Builds the lookup from each SlagDetectionTagId value to a TagId, pairing the device name plus
 * Constants.SDSTagPostfix with the enum member's own name as the tag name. The indexer reads that
 * lookup and throws for a missing key.
 */
#nullable enable
using System;
using System.Collections.Generic;
using DalneTec.Common;
using DalneTec.Common.Constant;

namespace DalneTec.Processors.Applications.SlagDetection;

/// <summary>
/// Configuration of tag-ids for a Slag Detection System
/// </summary>
public class SlagDetectionTagConfiguration
{
    public readonly Dictionary<SlagDetectionTagId, TagId> SlagDetectionTagIds;
        
    public TagId this[SlagDetectionTagId tagId] => SlagDetectionTagIds[tagId];

    public SlagDetectionTagConfiguration(string deviceName)
    {
        deviceName += Constants.SDSTagPostfix;
        SlagDetectionTagIds = new Dictionary<SlagDetectionTagId, TagId>();
        var slagTagNames = Enum.GetNames(typeof(SlagDetectionTagId));
        var slagTagIds = Enum.GetValues(typeof(SlagDetectionTagId));
           
        for (var i = 0; i < slagTagNames.Length; i++)
        {
            // Enum.GetNames and Enum.GetValues return their entries in the same order, so index i
            // pairs each name with its value. Two members sharing one value would make Add throw.
            SlagDetectionTagIds.Add((SlagDetectionTagId) slagTagIds.GetValue(i)!, new TagId(deviceName, slagTagNames[i]));
        }
    }
}
