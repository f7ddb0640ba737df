using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using DalneTec.Common;

namespace DalneTec.UI.Wpf.Services
{
    /// <summary>
    /// Utility class for creating backups of application settings and data.
    /// </summary>
    public static class BackupUtility
    {
        /// <summary>
        /// Together these build the paths CommonApplicationData\DalneTec\ImageProV2 for the source
        /// and CommonApplicationData\DalneTec\TrailModeBackUp.landconfig for the archive.
        /// </summary>
        private const string CommonAppDataPath = "DalneTec";
        private const string ImageProFolder = "ImageProV2";
        private const string BackupFileName = "TrailModeBackUp.landconfig";
        private const string LogsFolder = "Logs";

        /// <summary>
        /// Creates a zip backup of trail mode settings.
        /// </summary>
        /// <remarks>
        /// This method archives all configuration and data files from the ImageProV2 folder
        /// to a zip file named TrailModeBackUp.landconfig. The backup file is created in the
        /// DalneTec folder within the CommonApplicationData directory.
        /// 
        /// Note: The Logs folder is intentionally excluded from the backup as it contains
        /// application logs which are not essential for restoration.
        /// </remarks>
        /// <exception cref="UnauthorizedAccessException">Thrown when insufficient permissions to read/write files.</exception>
        /// <exception cref="IOException">Thrown when I/O error occurs during file operations.</exception>
        public static void CreateTrailModeBackupZip()
        {
            try
            {
                // Get the source directory path
                string sourceDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    CommonAppDataPath,
                    ImageProFolder);

                // Validate source directory exists
                if (!Directory.Exists(sourceDirectory))
                {
                    ErrorLogService.Warn(typeof(BackupUtility), $"Source directory not found: {sourceDirectory}", nameof(CreateTrailModeBackupZip));
                    // A missing source folder is logged and leaves any existing backup untouched
                    // rather than throwing.
                    return;
                }

                // Determine the backup file path
                string backupDirectory = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    CommonAppDataPath);
                
                // Ensure the backup directory exists
                Directory.CreateDirectory(backupDirectory);

                // The archive lives in the parent of the source folder, so it is never included in
                // its own contents.
                string backupFilePath = Path.Combine(backupDirectory, BackupFileName);

                // Delete existing backup file if it exists
                if (File.Exists(backupFilePath))
                {
                    // ZipArchiveMode.Create fails on an existing file, so any earlier backup is
                    // replaced.
                    File.Delete(backupFilePath);
                }

                // Create the zip archive
                using (ZipArchive archive = ZipFile.Open(backupFilePath, ZipArchiveMode.Create))
                {
                    // Recursively add all files except those in the Logs folder
                    string[] allFiles = Directory.GetFiles(sourceDirectory, "*", SearchOption.AllDirectories);
                    
                    foreach (string filePath in allFiles)
                    {
                        // Get the relative path from the source directory
                        string relativePath = Path.GetRelativePath(sourceDirectory, filePath);
                    
                                // Only entries whose first folder is Logs are skipped; a nested
                                // folder named Logs deeper in the tree is still archived, and the
                                // match ignores case.
                                string normalizedPath = relativePath;
                    
                                                // Skip files in the Logs folder
                                                if (!normalizedPath.StartsWith(LogsFolder + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    // Add the file to the archive with its relative path
                                                    archive.CreateEntryFromFile(filePath, relativePath);
                                                }
                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                ErrorLogService.Error(typeof(BackupUtility), "Backup creation failed", ex, nameof(CreateTrailModeBackupZip));
                                // Failures are logged here and still passed on, so the caller
                                // decides whether the backup is required.
                                throw; // Re-throw to allow caller to handle appropriately
                            }
                        }

    }
}
