/*
 * A file-based logger that is set up from LogSettings by Initialize and can Archive.
 */
using DalneTec.Common.Settings;

namespace DalneTec.Common.Logging;

public interface IFileSystem : IDataLogger
{
    void Initialize(LogSettings logSettings);

    void Archive();
}
