/*
 * Runs an hourly background thread that prunes and archives logged database data and video
 * recordings, according to DataManagementSettings. Each pass runs four steps in this order: delete
 * old logged data, export-then-delete logged data, delete old videos, and move old videos to an
 * archive folder. Each step checks its own enable flag and catches its own errors, so one failing
 * step does not stop the others. A settings-change handler swaps in new settings and a new
 * database logger between passes. Dispose cancels the token, which wakes the thread early, and
 * then waits up to five seconds for the loop to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using CommonServiceLocator;
using DalneTec.Common;
using DalneTec.Common.Constant;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Logging;
using DalneTec.Common.Settings;
using DalneTec.Processors.Recording;

namespace DalneTec.Processors
{
    public class DataArchiveDeleteService : IDisposable
    {
        // Dependendancy
        private SettingsBase _settings;
        /// <summary>
        /// Null unless the database is enabled, in which case it is created through
        /// DataBaseService.
        /// </summary>
        private IDatabase _dataLogger;
        private DataManagementSettings _dataManagementSettings;
        private DataBaseService _dbService;
        /// <summary>
        /// Set to null by the thread itself when its loop ends; Dispose polls this field to learn
        /// that the thread has finished.
        /// </summary>
        private Thread _archiveThread;
        private bool _isDisposed;
        private CancellationTokenSource _cancellationSource;
        private readonly TimeSpan _sleepTime;
        private VideoRecordingService _videoRecordingService;

        //constructor
        public DataArchiveDeleteService(SettingsBase settings, DataBaseService dbService)
        {
            _settings = settings;
            _dbService = dbService;
            _dataManagementSettings = _settings.DataManagementSettings;
            SettingChangedEventManager.AddHandler(_settings, SettingChanged);
            // The video service is resolved once here and is used each pass for disk and drive
            // queries.
            _videoRecordingService = (VideoRecordingService)ServiceLocator.Current.GetInstance(typeof(VideoRecordingService));

            // Without a DataBaseService or with the database disabled, no logger is created, so
            // the logged-data steps have no database to act on.
            if (dbService != null && _dataManagementSettings.UseDatabase)
            {
                InitConfig();
            }
            _sleepTime = TimeSpan.FromHours(1);
            _cancellationSource?.Dispose();
            _cancellationSource = new CancellationTokenSource();
            var cancellationToken = _cancellationSource.Token;
            // A background thread does not keep the process alive if Dispose is never called.
            _archiveThread = new Thread(() => RunArchiveService(cancellationToken))
            {
                IsBackground = true
            };
            _archiveThread.Start();
        }

        //config db with the settings from the json file
        private void InitConfig() // this function is called only if the db flag in the json is up
        {
            var dbStorage = StorageType.SQLServer.ToString();
            _dataLogger = _dbService.GetLoggingDBInstance(dbStorage);
        }

        //run data deleting and archiving service 
        private void RunArchiveService(CancellationToken cancellationToken)
        {
            // Each pass's duration is measured, so passes start about one hour apart rather than
            // one hour after the previous pass ended.
            var stopwatch = new Stopwatch();
            while (true)
            {
                if (cancellationToken.IsCancellationRequested) break;
                stopwatch.Start();
                DeleteLoggedData();
                ArchiveLoggedData();
                DeleteVideoData();
                ArchiveVideoData();
                stopwatch.Stop();
                // Example: a pass that takes 10 minutes leaves a 50 minute wait; a pass longer
                // than an hour gives a negative remainder, which is clamped to zero so the next
                // pass starts at once.
                var remaining = _sleepTime - stopwatch.Elapsed;
                // Waiting on the token's handle lets Cancel end the wait early instead of the full
                // sleep.
                cancellationToken.WaitHandle.WaitOne(remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero);
                if (cancellationToken.IsCancellationRequested) break;
                stopwatch.Reset();
            }
            _archiveThread = null;
        }

        /// <summary>
        /// Only a change to DataManagementSettings matters; the logger is re-created first when the
        /// database is enabled, and then the settings reference used by the steps is replaced.
        /// </summary>
        private void SettingChanged(object sender, SettingChangedEventArgs eventArgs)
        {
            if (eventArgs.SettingName == nameof(DataManagementSettings))
            {
                if (_settings.DataManagementSettings.UseDatabase)
                {
                    InitConfig();
                }
                _dataManagementSettings = _settings.DataManagementSettings;
            }
        }

        //delete db
        private void DeleteLoggedData()
        {
            if (!_dataManagementSettings.IsDeleteLoggedDataEnabled) return;
            try
            {
                // The interval text is parsed into a TimeSpan; records older than now minus that
                // span are removed.
                var deleteInterval = DateInterval.FromString(_dataManagementSettings.DeleteLoggedDataInterval).AsTimeSpan();
                _dataLogger?.DeleteLoggedData(GetStartDate(deleteInterval));
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error deleting logged data", e);
            }
        }

        //archiving db
        private void ArchiveLoggedData()
        {
            if (!_dataManagementSettings.IsArchiveLoggedDataEnabled) return;
            try
            {
                var archiveInterval = DateInterval.FromString(_dataManagementSettings.ArchiveLoggedDataInterval).AsTimeSpan();
                var startDate = GetStartDate(archiveInterval);
                // Export is awaited before deletion, so if the export throws, the delete is
                // skipped and the data stays in the database.
                ExportData(startDate, _dataManagementSettings.ArchiveLoggedDataPath);
                _dataLogger.DeleteLoggedData(startDate);
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error when archiving logged data", e);
            }
        }

        private void DeleteVideoData()
        {
            if (!_dataManagementSettings.IsDeleteVideoDataEnabled) return;
            try
            {
                var deleteInterval = DateInterval.FromString(_dataManagementSettings.DeleteVideoDataInterval).AsTimeSpan();
                var sourceDirectory = new DirectoryInfo(_dataManagementSettings.RecordingPath);
                var allowedExtensions = new HashSet<string>(Constants.Extensions, StringComparer.OrdinalIgnoreCase);
                // Recursively lists the recording folder and keeps entries created at or before
                // the cutoff whose extension appears in Constants.Extensions, matched ignoring
                // case; newest entries come first.
                var axmFileNames = sourceDirectory.GetFileSystemInfos("*.*", SearchOption.AllDirectories)
                    .Where(y => y.CreationTimeUtc <= GetStartDate(deleteInterval))
                    .Where(f => allowedExtensions.Contains(f.Extension))
                    .OrderByDescending(x => x.CreationTimeUtc).ToList();
                foreach (var fileName in axmFileNames)
                {
                    // Each file has its own try, so one locked or missing file does not stop the
                    // rest of the deletions.
                    try
                    {
                        // Skips entries already removed since the listing was taken.
                        if (File.Exists(fileName.FullName))
                        {
                            File.Delete(fileName.FullName);
                        }
                    }
                    catch (IOException e)
                    {
                        ErrorLogService.Error(GetType(), "Archive service was unable to delete file", e);
                    }
                    catch (Exception e)
                    {
                        ErrorLogService.Error(GetType(), "Error when deleting video file", e);
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error when deleting video data", e);
            }
        }

        private void ArchiveVideoData()
        {
            // The drive is looked up from the archive path before the enable flag is checked.
            var recordingDrive = _videoRecordingService.GetRecordingDriveName(_dataManagementSettings.ArchiveVideoDataPath);
            if (!_dataManagementSettings.IsArchiveVideoDataEnabled) return;
            try
            {
                // Videos are moved only while the used space on that drive is below ReserveLevel.
                if (_videoRecordingService.GetPercentageOfDiskSpaceUsed(recordingDrive) < _settings.DataManagementSettings.ReserveLevel)
                {
                    var archiveInterval = DateInterval.FromString(_dataManagementSettings.ArchiveVideoDataInterval).AsTimeSpan();
                    var sourceDirectory = new DirectoryInfo(_dataManagementSettings.RecordingPath);
                    var allowedExtensions = new HashSet<string>(Constants.Extensions, StringComparer.OrdinalIgnoreCase);
                    var axmFileNames = sourceDirectory.GetFileSystemInfos("*.*", SearchOption.AllDirectories)
                        .Where(y => y.CreationTimeUtc <= GetStartDate(archiveInterval))
                        .Where(f => allowedExtensions.Contains(f.Extension))
                        .OrderByDescending(x => x.CreationTimeUtc).ToList();
                    foreach (var fileName in axmFileNames)
                    {
                        try
                        {
                            // Files are moved flat into the archive folder by name only, so the
                            // subfolder structure is not kept; a name that already exists there
                            // makes File.Move throw, and that error is logged below.
                            var destinationPath = Path.Combine(_dataManagementSettings.ArchiveVideoDataPath, Path.GetFileName(fileName.FullName));
                            // A file already at its destination is left in place.
                            if (fileName.FullName != destinationPath && File.Exists(fileName.FullName))
                            {
                                File.Move(fileName.FullName, destinationPath);
                            }
                        }
                        catch (IOException e)
                        {
                            ErrorLogService.Error(GetType(), "Archive service was unable to move the video file", e);
                        }
                        catch (Exception e)
                        {
                            ErrorLogService.Error(GetType(), "Error when archiving video file", e);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                ErrorLogService.Error(GetType(), "Error when archiving video data", e);
            }
        }

        /// <summary>
        /// Example: a 30-day span returns the current local time minus 30 days.
        /// </summary>
        private static DateTime GetStartDate(TimeSpan archivePeriod)
        {
            return DateTime.Now - archivePeriod;
        }

        /// <summary>
        /// Temperature units are read from the current display settings, and the export writes XML
        /// in the multiple-output structure; Wait blocks this thread until the export finishes, and
        /// a failure reaches the caller as an exception.
        /// </summary>
        private static void ExportData(DateTime startDate, string archiveLoggedDataPath)
        {
            var tempUnit = ServiceLocator.Current.GetInstance<SettingsBase>().DisplaySettings.TemperatureUnits;
            var configuration = new DataExportConfiguration
            {
                StartDate = startDate,
                ExportPath = archiveLoggedDataPath,
                FileFormat = DataExportFileFormat.XML,
                OutputStructure = DataExportOutputStructure.Multiple
            };
            var progress = new ProgressReporter();
            var exporter = new DefaultFileExporter(configuration, progress, tempUnit);
            exporter.RunLoggedDataExport().Wait();
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Dispose(false) does nothing except mark the object as disposed.
        /// </summary>
        protected virtual void Dispose(bool isDisposing)
        {
            if (_isDisposed) return;
            if (isDisposing && _archiveThread != null)
            {
                _cancellationSource.Cancel();
                var killTime = DateTime.Now;
                // Polls for up to five seconds for the thread to null its field after seeing the
                // cancellation.
                while (DateTime.Now < killTime + TimeSpan.FromSeconds(5))
                {
                    if (_archiveThread == null) break;
                }
                // The token source is disposed only if the thread has exited; otherwise it is left
                // alone, because the thread may still be reading its token.
                if (_archiveThread == null)
                {
                    _cancellationSource?.Dispose();
                }
                _cancellationSource = null;
            }
            _isDisposed = true;
        }

        #endregion IDisposable Members
    }
}
