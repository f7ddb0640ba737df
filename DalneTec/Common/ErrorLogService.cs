/*
 * Routes application logging through NLog. Setting SolutionName builds a configuration that sends
 * Warn and higher to a rolling text file under that solution's Logs folder, and Info and higher to
 * an ErrorLogViewerTarget. Each level method writes the caller's type, the calling member and a
 * filtered message separated by pipes, and some overloads also append exception details.
 * CreateZipFile resolves the current log file path from the active configuration, appends system
 * and exception information to a text file, and zips the files of that directory tree.
 * SolutionName must be assigned before any method here reads the configuration.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using NLog;
using NLog.Config;
using NLog.Targets;
using DalneTec.Common.Constant;
using static DalneTec.Common.GenericMethods.GetAssemblyAttributes;
using LogLevel = NLog.LogLevel;

namespace DalneTec.Common;

public static class ErrorLogService
{
    /// <summary>
    /// Backing field that SetConfiguration reads to build the log folder path.
    /// </summary>
    private static string _solutionName;
    public static string SolutionName
    {
        get => _solutionName;
        // Every assignment rebuilds and replaces the whole NLog configuration, so the log location
        // always follows the latest value.
        set
        {
            _solutionName = value;
            SetConfiguration();
        }
    }

    private static void SetConfiguration()
    {
        LoggingConfiguration config = new LoggingConfiguration();

        // For example, the solution name "Demo" gives SolutionRootPath/Demo/Logs/LogFile.txt.
        var logFolder = Path.Combine(Constants.SolutionRootPath, _solutionName, "Logs");
        var fileName = Path.Combine(logFolder, @"LogFile.txt");
        // NLog renders the date layout at archive time and replaces {#} with the archive sequence
        // number.
        var archiveFileName = Path.Combine(logFolder, @"LogFile_${date:yyyy-MM-dd-HH-mm}.{#}.txt");

        // The file is reopened for each write rather than held open, and it is moved to a numbered
        // archive once it grows past ArchiveAboveSize bytes.
        var logFileTarget = new FileTarget("logfile") { FileName = fileName, ArchiveFileName = archiveFileName, ConcurrentWrites = true, KeepFileOpen = false, ArchiveNumbering = ArchiveNumberingMode.Sequence, ArchiveAboveSize = 104857600L};
        var viewerTarget = new ErrorLogViewerTarget();

        // Info goes only to the viewer target, while Debug and Trace match no rule and are
        // discarded.
        config.AddRule(LogLevel.Warn, LogLevel.Fatal, logFileTarget);
        config.AddRule(LogLevel.Info, LogLevel.Fatal, viewerTarget);

        LogManager.Configuration = config;
    }

    /// <summary>
    /// CallerMemberName fills methodName with the calling member, so a line reads like
    /// Namespace.Type|Method|text.
    /// </summary>
    public static void Fatal(Type source, string message, [CallerMemberName] string methodName = default)
    {
        Logger.Fatal($"{source.FullName}|{methodName}|{CleanMessage(message)}");
    }

    /// <summary>
    /// The formatted exception follows the message after a space.
    /// </summary>
    public static void Fatal(Type source, string message, Exception ex, [CallerMemberName] string methodName = default)
    {
        Logger.Fatal($"{source.FullName}|{methodName}|{CleanMessage(message)} {FormatException(ex)}");
    }

    public static void Error(Type source, string message, [CallerMemberName] string methodName = default)
    {
        Logger.Error($"{source.FullName}|{methodName}|{CleanMessage(message)}");
    }

    public static void Error(Type source, string message, Exception ex, [CallerMemberName] string methodName = default)
    {
        Logger.Error($"{source.FullName}|{methodName}|{CleanMessage(message)} {FormatException(ex)}");
    }

    public static void Warn(Type source, string message, [CallerMemberName] string methodName = default)
    {
        Logger.Warn($"{source.FullName}|{methodName}|{CleanMessage(message)}");
    }

    public static void Info(Type source, string message, [CallerMemberName] string methodName = default)
    {
        Logger.Info($"{source.FullName}|{methodName}|{CleanMessage(message)}");
    }

    public static void Debug(Type source, string message, [CallerMemberName] string methodName = default)
    {
        Logger.Debug($"{source.FullName}|{methodName}|{CleanMessage(message)}");
    }

    public static void Trace(Type source, string message, [CallerMemberName] string methodName = default)
    {
        Logger.Trace($"{source.FullName}|{methodName}|{CleanMessage(message)}");
    }

    private static string CleanMessage(string message)
    {
        // Drops every character not in the list, including ':', '|' and line breaks, so the text
        // cannot add fields or lines to the entry; for example "Path: C:\x|y" becomes "Path C\xy".
        message = new string(message.Where(c => "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789(),.-+=! \\%".Contains(c)).ToArray());
        return message;
    }

    private static string GetLogFileName()
    {
        // Finds the file target by the name given in SetConfiguration, so this depends on
        // SolutionName having been set.
        var logFile = (FileTarget)LogManager.Configuration.FindTargetByName("logfile");
        // Rendering the layout against the current time yields the concrete path it resolves to
        // now.
        var logEventInfo = new LogEventInfo { TimeStamp = DateTime.Now };
        return logFile.FileName.Render(logEventInfo);
    }

    private static string FormatException(Exception ex)
    {
        // A null exception yields an empty string, so the entry gains only a trailing space.
        var exception = string.Empty;

        if (ex != null)
        {
            exception = Environment.NewLine + "Exception: " + ex;

            if (ex.StackTrace != null)
            {
                exception += Environment.NewLine + "Stack Trace: " + ex.StackTrace;
            }

            if (ex.InnerException != null)
            {
                exception += Environment.NewLine + "Inner Exception: " + ex.InnerException;
            }

            // For type load failures, each loader exception message is added on its own line.
            var tlException = ex as ReflectionTypeLoadException;
            if (tlException != null)
            {
                exception += Environment.NewLine + "Load Exceptions:" + Environment.NewLine +
                             string.Join(Environment.NewLine, tlException.LoaderExceptions.Select(lex => lex.Message));
            }
        }
        return exception;
    }

    private static string FormatSystemInformation()
    {
        var result = new System.Text.StringBuilder();

        result.AppendLine("=============System Information================");
        // Product name and version are read from assembly attributes, and the remaining values
        // come from the runtime environment.
        result.AppendLine($"Product Name: {GetAssemblyAttribute<AssemblyTitleAttribute>(a => a.Title)}");
        result.AppendLine($"Product Version: {GetAssemblyAttribute<AssemblyFileVersionAttribute>(a => a.Version)}");
        result.AppendLine($"Operating System: {Environment.OSVersion.VersionString}");
        result.AppendLine($"OS Culture: {CultureInfo.CurrentCulture.DisplayName}");
        result.AppendLine($"UI Culture: {CultureInfo.CurrentUICulture.DisplayName}");

        return result.ToString();
    }

    public static void CreateZipFile(string zipFileName, Exception currentException)
    {
        string directoryName;
        var logFileName = GetLogFileName();

        if (string.IsNullOrWhiteSpace(logFileName))
        {
            // When no log path renders, a LandLogs folder under the temp path is used instead.
            directoryName = Path.Combine(Path.GetTempPath(), "LandLogs");
            Directory.CreateDirectory(directoryName);
        }
        else
        {
            directoryName = Path.GetDirectoryName(logFileName);
            var logDirectory = new DirectoryInfo(directoryName);
            if (logDirectory.Exists)
            {
                directoryName = logDirectory.Parent.FullName;
            }
        }

        if (!Directory.Exists(directoryName))
        {
            Directory.CreateDirectory(directoryName);
        }

        // The file opens in append mode, so each call adds another section to
        // SystemInformation.txt, which is then included in the zip.
        using (var streamWriter = new System.IO.StreamWriter(Path.Combine(directoryName, "SystemInformation.txt"), true))
        {
            streamWriter.WriteLine(FormatSystemInformation());

            if (currentException != null)
            {
                streamWriter.WriteLine("=============Current Exception================");
                streamWriter.WriteLine(FormatException(currentException));
            }
        }

        if (File.Exists(zipFileName))
        {
            File.Delete(zipFileName);
        }

        CreateZipFromDirectory(directoryName, zipFileName);
    }

    private static void CreateZipFromDirectory(string sourceDirectoryName, string zipFilePath)
    {
        using (var fileStream = new FileStream(zipFilePath, FileMode.Create))
        using (var archive = new ZipArchive(fileStream, ZipArchiveMode.Create))
        {
            // Collects files from all subfolders of the chosen directory.
            foreach (var filePath in Directory.GetFiles(sourceDirectoryName, "*.*", SearchOption.AllDirectories))
            {
                // Entry names keep only the file name and drop subfolders, so same-named files
                // from different folders become separate entries with the same name.
                var entryName = Path.GetFileName(filePath);
                var entry = archive.CreateEntry(entryName);
                entry.LastWriteTime = File.GetLastWriteTime(filePath);

                // ReadWrite sharing allows a log file to be read while another writer still holds
                // it open.
                using (var fileStreamForEntry = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var entryStream = entry.Open())
                {
                    fileStreamForEntry.CopyTo(entryStream);
                }
            }
        }
    }

    /// <summary>
    /// Gets a logger named after this class, and the rules match it because AddRule was given no
    /// name filter.
    /// </summary>
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
}
