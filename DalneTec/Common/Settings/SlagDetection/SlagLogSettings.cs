using DalneTec.Common.Enumerations;

namespace DalneTec.Common.Settings.SlagDetection;

/// <summary>
/// Which tags a tap logs, how often, and where (beside the recording or in a folder of its own).
/// </summary>
public class SlagLogSettings
{
    public SlagLogSettings()
        : this(false, true, null, new List<TagId>(), default)
    {
    }

    public SlagLogSettings(bool isLogToCSV, bool isUseSameFolderAsErfx, string customLogFileLocation,
        List<TagId> selectedTagIds, LogIntervalType selectedLogInterval)
    {
        IsLogToCSV = isLogToCSV;
        IsUseSameFolderAsErfx = isUseSameFolderAsErfx;
        CustomLogFileLocation = customLogFileLocation;
        SelectedTagIds = selectedTagIds;
        SelectedLogInterval = selectedLogInterval;
    }

    public bool IsLogToCSV { get; set; }
    public bool IsUseSameFolderAsErfx { get; set; }
    public string CustomLogFileLocation { get; set; }
    public List<TagId> SelectedTagIds { get; set; }
    public LogIntervalType SelectedLogInterval { get; set; }
}
