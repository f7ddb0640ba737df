using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using DalneTec.Common.Enumerations;

namespace DalneTec.Common
{
    public static class Helper
    {
        /// <summary>
        /// True for a UNC path or a path on a mapped network drive, and for an unset path: none of
        /// them is a local drive whose free space is watched.
        /// </summary>
        public static bool IsNetworkDrive(string path)
        {
            if (string.IsNullOrEmpty(path) || path.StartsWith(@"\\"))
                return true;
            var root = Path.GetPathRoot(path);
            return !string.IsNullOrEmpty(root) && new DriveInfo(root).DriveType == DriveType.Network;
        }

        /// <summary>
        /// The temperature unit of a tag's data context; Celsius for any other context.
        /// </summary>
        public static TemperatureUnits ConvertToTemperatureUnit(this TagDataContext dataContext) =>
            dataContext switch
            {
                TagDataContext.TemperatureF => TemperatureUnits.F,
                TagDataContext.TemperatureK => TemperatureUnits.K,
                _ => TemperatureUnits.C
            };

        /// <summary>
        /// True for the temperature contexts (C, F, K).
        /// </summary>
        public static bool IsTemperature(this TagDataContext dataContext) =>
            dataContext is TagDataContext.TemperatureC or TagDataContext.TemperatureF or TagDataContext.TemperatureK;

        /// <summary>
        /// The value's description text, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(this Enum value) => value.ToFriendlyString();

        /// <summary>
        /// A UTC offset as written in file headers, e.g. "+01:00" or "-05:30".
        /// </summary>
        public static string ToTimeZoneOffSet(this TimeSpan offset) =>
            (offset < TimeSpan.Zero ? "-" : "+") + offset.ToString(@"hh\:mm");

        public static void CreateDirectoryIfNotExist(string path)
        {
            if (!Directory.Exists(path))
                Directory.CreateDirectory(path);
        }

        /// <summary>
        /// True when a file can be created in the folder.
        /// </summary>
        public static bool HasWriteAccessToFolder(string path)
        {
            try
            {
                var file = Path.Combine(path, Path.GetRandomFileName());
                File.WriteAllBytes(file, []);
                File.Delete(file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// The root of the path's drive, such as C:\.
        /// </summary>
        public static string GetDriveName(string path) => Path.GetPathRoot(path);

        /// <summary>
        /// Renders the visual, at the size of its content, into a bitmap.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource CreateBitmapFromVisual(System.Windows.Media.Visual visual)
        {
            var bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(visual);
            var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(Math.Max(1, (int)Math.Ceiling(bounds.Width)),
                Math.Max(1, (int)Math.Ceiling(bounds.Height)), 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
            bitmap.Render(visual);
            return bitmap;
        }

        /// <summary>
        /// Checks that a recording can go to the folder: it exists, it can be written to, and its
        /// drive is used below the reserve level (a percentage). A network drive is never full here.
        /// </summary>
        public static bool ValidateRecording(string path, double reserveLevel, out bool isDirectoryExist,
            out bool hasWriteAccess, out bool isSpaceAvailable, out string driveName)
        {
            isDirectoryExist = !string.IsNullOrWhiteSpace(path) && Directory.Exists(path);
            hasWriteAccess = isDirectoryExist && HasWriteAccessToFolder(path);
            driveName = isDirectoryExist ? GetDriveName(path) : string.Empty;
            isSpaceAvailable = false;
            if (isDirectoryExist)
            {
                var drive = IsNetworkDrive(path) ? null : new DriveInfo(driveName);
                isSpaceAvailable = drive == null ||
                    100.0 * (drive.TotalSize - drive.AvailableFreeSpace) / drive.TotalSize < reserveLevel;
            }
            return isDirectoryExist && hasWriteAccess && isSpaceAvailable;
        }

        /// <summary>
        /// A file in the folder named from the parts given, the ones not empty joined by '_', then
        /// the local time to the millisecond.
        /// </summary>
        public static string GenerateRecordingFilePath(string basePath, string fileExtension, string deviceName,
            string triggerName = "", string tagValue = "", string recordingName = "")
        {
            var parts = new[] { recordingName, deviceName, triggerName, tagValue, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") };
            return Path.Combine(basePath, string.Join("_", parts.Where(x => !string.IsNullOrEmpty(x))) + fileExtension);
        }

        public static string GenerateReportFilePath(string folder, string fileExtension) =>
            GenerateRecordingFilePath(folder, fileExtension, "Report");

        /// <summary>
        /// True unless both lists hold the same items in the same order; two nulls are equal.
        /// </summary>
        public static bool AreListsNotEqual<T>(IEnumerable<T> first, IEnumerable<T> second) =>
            first == null || second == null ? first != second : !first.SequenceEqual(second);

        /// <summary>
        /// The value itself when it is of the enum type, else its text read as a member name.
        /// </summary>
        public static T ConverterToEnumFromObject<T>(object value) where T : struct, Enum =>
            value is T member ? member : Enum.Parse<T>(value.ToString());

        public static bool IsPortInUse(int port) =>
            IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners().Any(x => x.Port == port);

        /// <summary>
        /// This machine's first IPv4 address.
        /// </summary>
        public static string GetIPAddressHost() =>
            Dns.GetHostEntry(Dns.GetHostName()).AddressList.FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString();

        public static bool PingHost(string host)
        {
            try
            {
                using var ping = new Ping();
                return ping.Send(host, 1000).Status == IPStatus.Success;
            }
            catch (PingException)
            {
                return false;
            }
        }
    }
}
