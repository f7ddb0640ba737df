/*
 * Data holder for one recording's drive: its usage, whether it is blocked, and its not-found
 * message state.
 */
namespace DalneTec.Processors.Recording;

public class RecordingDriveInfo
{
    public string DriveName { get; set; }
    public double PercentageOfDriveSpaceUsed { get; set; }
    public string RecordingTypeName { get; set; }
    public bool IsBlocked { get; set; }
    public bool IsDriveNotFoundMessageDisplayed { get; set; }
    public Guid RecordingID { get; set; }
}
