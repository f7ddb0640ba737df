/*
 * Holds the identity, network, calibration and detector data of one camera and builds it from the
 * XML strings the native API returns. ParseDeviceListXml turns a discovery list into entries:
 * found cameras carry only network data, while connected cameras also get a device number and the
 * full information read by ParseCameraInfo, which ParseDeviceInfo also uses for a single device's
 * XML. CreateCalibrationLabel joins the range and coefficients into the label string the camera
 * class passes to temperature correction.
 */
using System.Globalization;
using System.Net;
using System.Xml.Linq;

namespace DalneTec.Devices.Bel.Api
{
	internal class BelCameraInfo
	{
		public static List<BelCameraInfo> ParseDeviceListXml(string deviceList)
		{
			var devices = new List<BelCameraInfo>();

			var xList = XDocument.Parse(deviceList)?.Root;
			var xFoundCameras = xList.Element("FoundCameras");
			// The Number element is required in both sections, since casting a missing one to int
			// throws; entries are read as Camera1 to CameraN and missing ones are skipped.
			var numOfFound = (int)xFoundCameras.Element("Number");
			if (numOfFound > 0)
			{
				for (int i = 1; i <= numOfFound; i++)
				{
					var xCameraInfo = xFoundCameras.Element($"Camera{i}");
					if (xCameraInfo != null && CanConnectCamera(xCameraInfo))
					{
						devices.Add(ParseFoundCamera(xCameraInfo));
					}
				}
			}

			// Connected cameras follow found ones in the result and skip the CanConnect check.
			var xConnectedCameras = xList.Element("ConnectedCameras");
			var numOfConnected = (int)xConnectedCameras.Element("Number");
			if (numOfConnected > 0)
			{
				for (int i = 1; i <= numOfConnected; i++)
				{
					var xCameraInfo = xConnectedCameras.Element($"Camera{i}");
					if (xCameraInfo != null)
					{
						devices.Add(ParseConnectedCamera(xCameraInfo));
					}
				}
			}

			return devices;
		}

		public static BelCameraInfo ParseDeviceInfo(uint deviceNumber, string xDeviceInfo)
		{
			var doc = XDocument.Parse(xDeviceInfo);
			var info = new BelCameraInfo() { DeviceNumber = deviceNumber };
			ParseCameraInfo(info, doc.Root);
			return info;
		}

		private static BelCameraInfo ParseConnectedCamera(XElement xConnected)
		{
			var info = new BelCameraInfo() { DeviceNumber = (uint)xConnected.Element("DAQDeviceNo"), IsConnected = true };
			var xCameraInfo = xConnected.Element("DIAS_IR_Camera_Information");
			ParseCameraInfo(info, xCameraInfo);

			return info;
		}

		private static BelCameraInfo ParseFoundCamera(XElement xFound)
		{
			var info = new BelCameraInfo();

			var xNetwork = xFound.Element("Network");
			if (xNetwork != null)
			{
				info.IPAddress = IPAddress.Parse((string)xNetwork.Element("IPAddr"));
				info.SubnetMask = IPAddress.Parse((string)xNetwork.Element("SubnetMask"));
				// Any NWConfig other than StaticIP, including a missing one, counts as DHCP.
				info.IsDHCP = (string)xNetwork.Element("NWConfig") != "StaticIP";
				info.MacAddress = (string)xNetwork.Element("MACAddr");
			}

			return info;
		}

		private static bool CanConnectCamera(XElement xCameraInfo)
		{
			var xAvailable = xCameraInfo.Element("CanConnect");
			// A missing element or any value other than 1 leaves the camera out of the list.
			return xAvailable != null && ((int)xAvailable == 1);
		}

		public BelCameraInfo()
		{
			IsConnected = false;
		}

		public bool IsConnected { get; internal set; }

		public string CameraId { get; private set; }

		public uint DeviceNumber { get; private set; }

		public IPAddress IPAddress { get; private set; }

		public IPAddress SubnetMask { get; private set; }

		public bool IsDHCP { get; private set; }

		public int MinTemp { get; private set; }

		public int MaxTemp { get; private set; }

		public DateTime CalibrationDate { get; private set; }

		public double CoeffA { get; private set; }

		public double CoeffB { get; private set; }

		public double CoeffC { get; private set; }

		public double CoeffH { get; private set; }

		public double DetectorFPS { get; private set; }

		public string MacAddress { get; private set; }

		public string FirmwareVersion { get; private set; }

		// Format: 1/600/2000/x/y/z/h
		internal string CreateCalibrationLabel()
		{
			var calRecipe = 1; // Currently a constant value
			// Invariant culture keeps '.' as the decimal separator, so with MinTemp 600, MaxTemp
			// 2000 and CoeffA 1.5 the label begins 1/600/2000/1.5 in every locale.
			return $"{calRecipe}/{MinTemp}/{MaxTemp}/{CoeffA.ToString(CultureInfo.InvariantCulture)}/{CoeffB.ToString(CultureInfo.InvariantCulture)}/{CoeffC.ToString(CultureInfo.InvariantCulture)}/{CoeffH.ToString(CultureInfo.InvariantCulture)}";
		}

		private static void ParseCameraInfo(BelCameraInfo info, XElement xParent)
		{
			var xInfo = xParent?.Element("Information");
			if (xInfo != null)
			{
				var xCamera = xInfo.Element("Camera")?.Element("ID");
				if (xCamera != null)
				{
					info.CameraId = (string)xCamera;
				}

				var xNetwork = xInfo.Element("Network");
				if (xNetwork != null)
				{
					info.IPAddress = IPAddress.Parse((string)xNetwork.Element("IPAddr"));
					info.SubnetMask = IPAddress.Parse((string)xNetwork.Element("SubnetMask"));
					info.IsDHCP = (string)xNetwork.Element("NWConfig") != "StaticIP";
					info.MacAddress = (string)xNetwork.Element("MACAddr");
				}

				var xFirmware = xInfo.Element("Firmware");
				if (xFirmware != null)
				{
					// Missing firmware elements become empty parts between the slashes, keeping
					// the four parts in fixed order.
					info.FirmwareVersion = $"{(string)xFirmware.Element("SPU-SW")}/{(string)xFirmware.Element("SPU-HW")}/{(string)xFirmware.Element("ETH-SW")}/{(string)xFirmware.Element("ETH-HW")}";
				}
			}

			var xSettings = xParent?.Element("Settings")?.Element("MRange");
			if (xSettings != null)
			{
				info.MinTemp = (int)xSettings.Element("Min");
				info.MaxTemp = (int)xSettings.Element("Max");
				// An unparsable date leaves CalibrationDate at its default, whereas the numeric
				// casts throw on a missing or malformed element.
				if (DateTime.TryParse((string)xSettings.Element("Date"), out DateTime calDateTime))
					info.CalibrationDate = calDateTime;
				info.DetectorFPS = (double)xSettings.Element("DetectorFpS");

				var xCoeffs = xSettings.Element("Coefficients");
				if (xCoeffs != null)
				{
					info.CoeffA = (double)xCoeffs.Element("A");
					info.CoeffB = (double)xCoeffs.Element("B");
					info.CoeffC = (double)xCoeffs.Element("C");
					info.CoeffH = (double)xCoeffs.Element("H");
				}
			}
		}
	}
}
