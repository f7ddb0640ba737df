/*
 * Drives a thermal camera through the native BelAccess API and presents it as a level-2 camera
 * device that delivers frames of temperatures in degrees Celsius. ConnectToCamera opens the link
 * through the shared ConnectionRegulator, loads the camera's saved settings once, reads the real
 * image size, pushes NUC, emissivity and ambient settings to the camera and builds the temperature
 * lookup table. Streaming starts with OnStartRunLiveStream, which caches the IRDX handle and
 * registers an event that ReadFrame waits on for each frame before converting the float pixels to
 * 16-bit values. Many getters and setters fetch the IRDX handle from the device number on each
 * call and return fixed defaults while disconnected.
 */
using System.ComponentModel.Composition;
using System.Xml.XPath;
using System.Runtime.Intrinsics.X86;
using System.Runtime.Intrinsics;

using DalneTec.Common;
using DalneTec.Common.Enumerations;
using DalneTec.Common.Imaging;
using DalneTec.Common.TemperatureProcessing;
using DalneTec.Common.TemperatureProcessing.TemperatureCorrections;
using DalneTec.Devices.Api.Level1;
using DalneTec.Devices.Api.Level2;

namespace DalneTec.Devices.Bel.Api
{
	/// <summary>
	/// Exported through MEF as a Level1 Device with DeviceType metadata "BelCamera", the same
	/// string GetDeviceType returns, so a composition container can select this class by that type
	/// name.
	/// </summary>
	[Export(typeof(DalneTec.Devices.Api.Level1.Device))]
	[DeviceMetaData(DeviceType = "BelCamera")]
	public class BelCamera : CameraBase
	{
		/// <summary>
		/// Shared singleton used for opening, closing and discovering connections, so every
		/// instance of this class works through the same regulator.
		/// </summary>
		private ConnectionRegulator _regulator;
		/// <summary>
		/// Starts from the base class's default camera settings; on the first successful connect it
		/// is replaced by the copy loaded from file, and _cameraSettings then points at that copy's
		/// CameraSettings.
		/// </summary>
		private Settings _settings;
		/// <summary>
		/// Starts empty, so DeviceNumber and CameraId hold defaults until ConnectToCamera replaces
		/// it with the info from OpenConnection, which may be null when opening fails.
		/// </summary>
		private BelCameraInfo _cameraInfo;
		/// <summary>
		/// Built from the camera's range and coefficients on connect, returned for every label
		/// number and passed to the temperature correction factory.
		/// </summary>
		private string _calibrationLabel;
		/// <summary>
		/// Periodic shutter trigger, created lazily by SetAutomaticTimeNuc or SetNucState and
		/// disposed on disconnect.
		/// </summary>
		private System.Threading.Timer _nucTimer;

		// Stream stuff
		private IntPtr _pStreamIrdx;
		/// <summary>
		/// Auto-reset event created on each stream start; the camera signals it when a frame is
		/// ready and ReadFrame waits on it.
		/// </summary>
		private IntPtr _hStreamEvent;
		// Image stuff
		private uint _imageBufferSize;
		/// <summary>
		/// One float per pixel, sized width × height on connect and reused for every frame;
		/// _imageBufferSize is its length in bytes, e.g. 640 × 480 × 4 = 1,228,800.
		/// </summary>
		private float[] _imageData;

		public BelCamera()
			: base()
		{
			_regulator = ConnectionRegulator.Instance;
			_settings = new Settings(_cameraSettings);

			_cameraInfo = new BelCameraInfo();

			// Placeholder size returned by GetCameraResolution until ConnectToCamera reads the
			// real size from the camera.
			_imageWidth = 640;
			_imageHeight = 480;
		}

		#region IDeviceLevel2 Implementation
		public override IEnumerable<SupportedDevice> SupportedDevices
		{
			get
			{
				return new List<SupportedDevice>()
				{
					new SupportedDevice(DeviceLevel1Enumerations.DeviceCategory.Camera, "BelCamera", Cameras.BelCamera.ToString(), Cameras.BelCamera.ToFriendlyString())
				};
			}
		}

		public override string TagIdPrefix => _tagIdPrefix;

		#endregion

		#region IDeviceCameraLevel2 Implementation

		public override void SaveSettings()
		{
			// Settings are stored per CameraId, which is only set once a connection has filled
			// _cameraInfo.
			_settings.ToFile(SettingsPath, _cameraInfo.CameraId);
		}

		protected override void SetFocusTypeDALTATO(int focusValue)
		{
			try
			{
				// 1 maps to one near step and 2 to one far step; any other value does nothing, and
				// exceptions from the focus call are discarded.
				switch (focusValue)
				{
					case 1:
						{
							AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType.NearStep);
						}
						break;
					case 2:
						{
							AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType.FarStep);
						}
						break;

				}
			}
			catch (Exception)
			{ }
		}

		private void AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType focusType)
		{
			if (IsConnected)
			{
				// Sends one motor command and returns; nothing is sent while disconnected, and any
				// focus type other than the two steps sends STOP.
				BelAccess.DDAQ_MOTORFOCUS motorFocus = BelAccess.DDAQ_MOTORFOCUS.STOP;
				switch (focusType)
				{
					case DeviceCameraLevel2Enumerations.AdjustFocusType.FarStep:
						motorFocus = BelAccess.DDAQ_MOTORFOCUS.FAR_STEP;
						break;
					case DeviceCameraLevel2Enumerations.AdjustFocusType.NearStep:
						motorFocus = BelAccess.DDAQ_MOTORFOCUS.NEAR_STEP;
						break;
					default:
						motorFocus = BelAccess.DDAQ_MOTORFOCUS.STOP;
						break;
				}

				BelAccess.DDAQ_DEVICE_DO_MOTORFOCUS(_cameraInfo.DeviceNumber, motorFocus);
			}
		}

		public override double GetBackgroundTemperature()
		{
			// Rounded to two decimals, e.g. a stored 23.456 returns 23.46.
			return Math.Round(_settings.BackgroundTemperatureC, 2);
		}

		public override BackgroundMode GetBackgroundTemperatureMode()
		{
			return _settings.BackgroundMode;
		}

		public override string GetCalibrationLabel(int calibrationLabelNum)
		{
			// The number argument is ignored: the single label built at connect time is returned,
			// or null before any connect.
			return _calibrationLabel;
		}

		public override DateTime GetCameraCalibrationDate()
		{
			if (IsConnected)
				return _cameraInfo.CalibrationDate;

			return new DateTime();
		}

		public override string GetCameraMacAddress()
		{
			if (IsConnected)
				return _cameraInfo.MacAddress;

			return string.Empty;
		}

		public override int[] GetCameraResolution()
		{
			return new int[] { (int)_imageWidth, (int)_imageHeight };
		}

		public override double GetCameraTemperature()
		{
			if (IsConnected)
			{
				float temp = 0;
				bool valid = false;
				// The camera reports a validity flag with the value; an invalid reading yields 0
				// instead of the raw temperature.
				BelAccess.DDAQ_DEVICE_GET_CAMERATEMP(_cameraInfo.DeviceNumber, ref temp, ref valid);
				if (valid)
					return temp;
				else
					return 0;
			}
			return 35; // Return 35 (nominal thermal camera temp).
		}

		public override double[] GetTemperatureRange()
		{
			var range = new double[2];

			// Connected ranges come from the MRange settings parsed into _cameraInfo; in both
			// branches the result is also cached in the base range fields.
			if (IsConnected)
			{
				range[0] = _cameraInfo.MinTemp;
				range[1] = _cameraInfo.MaxTemp;
			}
			else // Default temp range
			{
				range[0] = 600;
				range[1] = 2000;
			}

			_cameraMinTempRangeC = range[0];
			_cameraMaxTempRangeC = range[1];

			return range;
		}

		public override Cameras GetCameraType()
		{
			return Cameras.BelCamera;
		}

		public override double GetWindowTransmissionFactor()
		{
			return 1.0;
		}

		public override void SetWindowTransmissionFactor(double transmissionFactor)
		{
			// No support
		}

		public override Type GetCommsType()
		{
			return typeof(TCPCommsSettings);
		}

		public override string GetDeviceType()
		{
			return "BelCamera";
		}

		public override string GetDeviceSubType()
		{
			return _tcpCommsSettings.DeviceSubType;
		}

		public override double GetEmissivity()
		{
			return _settings.Emissivity;
		}

		public override string GetFirmwareVersion()
		{
			if (IsConnected)
			{
				return _cameraInfo.FirmwareVersion;
			}

			return string.Empty;
		}

		private int GetFocusPosition()
		{
			IntPtr pIrdx = 0;
			// Get Irdx
			BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref pIrdx);

			UInt16 focusPosition = 0;
			UInt16 unknownValue = 0;

			// Get the focus position as known by the camera
			BelAccess.DDAQ_IRDX_ACQUISITION_GET_MOTOR_FOCUS_POSITION(pIrdx, ref focusPosition, ref unknownValue);

			return focusPosition;
		}

		public override double GetFrameRate()
		{
			if (IsConnected)
			{
				BelAccess.DDAQ_ERROR errorCode;

				IntPtr pIrdx = 0;
				BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref pIrdx);

				UInt16 divideRate = 1;
				errorCode = BelAccess.DDAQ_IRDX_ACQUISITION_GET_FRDIVIDER(pIrdx, ref divideRate);
				if ((UInt16)errorCode != BelAccess.DDAQ_OK)
				{
					ErrorLogService.Error(GetType(), "Error getting frame rate: " + ((UInt16)errorCode).ToString(), "GetFrameRate");
					// continue since the rest of the calculations might be useful
				}

				// A divider of 0 is clamped to 1 so the division below cannot fail.
				if (divideRate < 1)
					divideRate = 1;

				// Effective rate is the detector rate divided by the camera's divider, to one
				// decimal: DetectorFPS 50 with divider 3 gives 16.7.
				return Math.Round(_cameraInfo.DetectorFPS / divideRate, 1);
			}

			return 50;
		}

		public override string GetNUCStateDALTATO()
		{
			return GetNucState().ToString();
		}

		private DeviceCameraLevel2Enumerations.NucState GetNucState()
		{
			if (IsConnected)
			{
				BelAccess.DDAQ_SHUTTERTRIGGER trigger = BelAccess.DDAQ_SHUTTERTRIGGER.NO;
				IntPtr pIrdx = 0;
				BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref pIrdx);
				BelAccess.DDAQ_IRDX_ACQUISITION_GET_SHUTTERTRIGGER(pIrdx, ref trigger);

				// Only NO maps to Disable; any other trigger, including the SW trigger that
				// SetNucState uses for both Enable and Inhibit, reads back as Enable.
				if (trigger == BelAccess.DDAQ_SHUTTERTRIGGER.NO)
					return DeviceCameraLevel2Enumerations.NucState.Disable;
				else
					return DeviceCameraLevel2Enumerations.NucState.Enable;
			}

			return DeviceCameraLevel2Enumerations.NucState.Disable;
		}

		public override FrameDataType FrameDataType => FrameDataType.TemperaturesC;

		public override int GetAutomaticTimeNucDALTATO()
		{
			return GetAutomaticNucTime();
		}

		private int GetAutomaticNucTime()
		{
			// Seconds between automatic NUCs; the timer period is this value × 1000 ms.
			return _settings.NucTime;
		}

		public override void SetAutomaticTimeNucDALTATO(int time)
		{
			SetAutomaticTimeNuc(time);
		}

		private void SetAutomaticTimeNuc(int time)
		{
			try
			{
				// The time is stored before the timer is touched, so it persists even if the timer
				// call throws.
				_settings.NucTime = time;

				// Due time 0 fires the callback at once, then every NucTime seconds (30 gives
				// 30,000 ms). A NucTime of 0 gives one immediate callback with no repetition, and
				// a negative time makes the timer call throw, which is logged below.
				if (_nucTimer == null)
					_nucTimer = new System.Threading.Timer(NucTimer, null, 0, _settings.NucTime * 1000);
				else
					_nucTimer.Change(0, (_settings.NucTime * 1000));

			}
			catch (Exception ex)
			{
				ErrorLogService.Error(GetType(), "Error while setting NUC time", ex, "SetAutomaticTimeNuc");
			}
		}

		public override void SetBackgroundTemperature(double temperature)
		{
			_settings.BackgroundTemperatureC = temperature;
		}

		public override void SetBackgroundTemperatureMode(BackgroundMode backgroundMode)
		{
			_settings.BackgroundMode = backgroundMode;
		}

		public override void SetCommsSettings(CommsSettings commsSettings)
		{
			// Settings of any other comms type are ignored; the user device name becomes the tag
			// id prefix.
			if (commsSettings is TCPCommsSettings tcp)
			{
				_tcpCommsSettings = tcp;
				_tcpCommsSettings.Use = true; // Turn on comms settings so it isn't discovered during discover
				_tagIdPrefix = commsSettings.UserDeviceName;
			}
		}

		public override void SetEmissivity(double emissivity)
		{
			// Accepts only values in (0, 1.2] and otherwise keeps the stored emissivity; the
			// camera itself stays at 1.0, and this value feeds the temperature lookup table.
			if (emissivity > 0 && emissivity <= 1.2)
			{
				_settings.Emissivity = emissivity;
			}
		}

		public override void SetFrameRate(double frameRate)
		{
			// A zero, negative or above-detector request falls back to the full detector rate.
			if (frameRate <= 0 || frameRate > _cameraInfo.DetectorFPS)
				frameRate = _cameraInfo.DetectorFPS;

			// The divider is the rounded ratio: with DetectorFPS 50 a request of 20 gives 2.5,
			// which Math.Round's banker's rounding makes 2, so the camera runs at 25 fps while
			// _frameRate keeps 20.
			UInt16 frameRateDivider = (UInt16)Math.Round(_cameraInfo.DetectorFPS / frameRate);
			_settings.FrameRateDivider = frameRateDivider;
			_frameRate = frameRate;

			IntPtr pIrdx = 0;
			BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref pIrdx);

			// While streaming, acquisition is stopped around the divider change and restarted
			// afterwards; the restart runs even when setting the divider failed.
			if (_isStreaming)
			{
				BelAccess.DDAQ_DEVICE_DO_STOP(_cameraInfo.DeviceNumber);
			}

			BelAccess.DDAQ_ERROR errorCode = BelAccess.DDAQ_IRDX_ACQUISITION_SET_FRDIVIDER(pIrdx, frameRateDivider);
			if ((ushort)errorCode != BelAccess.DDAQ_OK)
			{
				ErrorLogService.Error(GetType(), "Error setting frame rate: " + ((UInt16)errorCode).ToString(), "SetFrameRate");
			}

			if (_isStreaming)
			{
				BelAccess.DDAQ_DEVICE_DO_START(_cameraInfo.DeviceNumber);
			}
		}

		public override void SetAutoTargetFocusDALTATO(double targetDistance)
		{
			SetAutoTargetFocus(targetDistance);
		}

		private void SetAutoTargetFocus(double targetDistance)
		{
			// Converts distance to a target motor position that falls as distance grows and
			// approaches 7412 for large distances; a distance of 1000 gives 1/0.0633552 + 7412.588
			// ≈ 7428.
			var iTargetFocusPosition = (int)(1 / (6.3353E-05 * targetDistance + 2.21977E-06) + 7412.588144);
			var focusTemp = GetFocusPosition();
			var focusTempPrev = focusTemp;
			// The first loop drives focus towards zero with far steps; it stops early when a step
			// leaves the position unchanged, at the motor's lower limit.
			while (focusTempPrev != 0) // Adjust down until the camera won't go any further
			{
				AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType.FarStep);
				focusTempPrev = GetFocusPosition();
				if (focusTemp == focusTempPrev)
				{
					// Lower limit reached (camera won't go any further)
					break;
				}
				focusTemp = focusTempPrev;
			}
			// Steps near until the position reaches the target, checking before each step, so the
			// final position can pass the target by up to one step; a step that leaves the
			// position unchanged ends the method.
			while (focusTemp < iTargetFocusPosition)// Adjust UP until the camera won't go any further
			{
				AdjustFocus(DeviceCameraLevel2Enumerations.AdjustFocusType.NearStep);
				focusTempPrev = GetFocusPosition();
				if (focusTemp == focusTempPrev)
				{
					// Exit all condition (camera won't go any further)
					return;
				}
				focusTemp = focusTempPrev;
			}
		}

		protected override void NucNowDALTATO(bool nucNow)
		{
			NucNow(nucNow);
		}

		protected override void NucInhibitDALTATO(bool nucInhibit)
		{
			// Inhibit keeps the SW trigger but NucTimer only fires in Enable, so automatic NUCs
			// stop; clearing the inhibit selects Disable, which turns the trigger off.
			if (nucInhibit)
				SetNucState(DeviceCameraLevel2Enumerations.NucState.Inhibit);
			else
				SetNucState(DeviceCameraLevel2Enumerations.NucState.Disable);
		}

		private void NucNow(bool nucNow)
		{
			// Triggers one shutter process; false, or a disconnected camera, does nothing.
			if (nucNow && IsConnected)
			{
				BelAccess.DDAQ_DEVICE_DO_SHUTTERPROC(_cameraInfo.DeviceNumber);
			}
		}

		public override void SetNUCStateDALTATO(string nucState)
		{
			DeviceCameraLevel2Enumerations.NucState result;
			// An unparsable string leaves result at the enum's default value, which is then
			// applied.
			Enum.TryParse(nucState, out result);
			SetNucState(result);
		}

		public void SetNucState(DeviceCameraLevel2Enumerations.NucState state)
		{
			if (IsConnected)
			{
				BelAccess.DDAQ_SHUTTERTRIGGER trigger = BelAccess.DDAQ_SHUTTERTRIGGER.NO;
				// Enable and Inhibit both select the software trigger; every other state turns the
				// trigger off.
				if (state == DeviceCameraLevel2Enumerations.NucState.Enable || state == DeviceCameraLevel2Enumerations.NucState.Inhibit)
					trigger = BelAccess.DDAQ_SHUTTERTRIGGER.SW;

				IntPtr pIrdx = 0;
				BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref pIrdx);
				BelAccess.DDAQ_IRDX_ACQUISITION_SET_SHUTTERTRIGGER(pIrdx, trigger);

				// The state is recorded only on this connected path; NucTimer reads it to decide
				// whether to fire.
				_settings.NucState = state;

				// Set to enable and we don't have a timer set, set up NUC timer.
				if (state == DeviceCameraLevel2Enumerations.NucState.Enable && _nucTimer == null)
				{
					// An existing timer is left as is, so its period changes only through
					// SetAutomaticTimeNuc.
					_nucTimer = new System.Threading.Timer(NucTimer, null, 0, _settings.NucTime * 1000);
				}
			}
		}

		public override void SetIPAddress(bool isDhcp, System.Net.IPAddress ipAddress, System.Net.IPAddress subnetMask)
		{
			SetIPAddressToCamera(isDhcp, ipAddress, subnetMask);
		}

		protected override void OnStartRunLiveStream()
		{
			_pStreamIrdx = 0;
			// The IRDX handle is cached for ReadFrame, which reads pixels from it on every frame.
			BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref _pStreamIrdx);

			// Auto-reset and initially unsignalled, so each wait in ReadFrame consumes one signal;
			// it is registered before the start so the first frame notification has an event to
			// signal.
			_hStreamEvent = BelAccess.CreateEvent(IntPtr.Zero, false, false, "");
			BelAccess.DDAQ_DEVICE_SET_MSGHEVENT(_cameraInfo.DeviceNumber, _hStreamEvent);
			BelAccess.DDAQ_DEVICE_DO_START(_cameraInfo.DeviceNumber);
		}

		protected override void OnStopRunLiveStream()
		{
			// _cameraInfo is null after a failed OpenConnection, leaving no device number to stop.
			if (_cameraInfo == null)
				return;

			// The camera is given a -1 handle in place of the event before acquisition stops, and
			// only then is the event handle closed.
			BelAccess.DDAQ_DEVICE_SET_MSGHEVENT(_cameraInfo.DeviceNumber, new IntPtr(-1));
			BelAccess.DDAQ_DEVICE_DO_STOP(_cameraInfo.DeviceNumber);

			//Cleanup
			BelAccess.CloseHandle(_hStreamEvent);
		}

		public override string Tunnel(string password, string command)
		{
			return string.Empty;
		}

		public override void DeregisterAllTags()
		{
			// The tag update timer is stopped first so no update runs while tags are being
			// deregistered.
			base.StopUpdateTagTimer();

			base.DeregisterAllTags();
		}
		#endregion

		protected override IEnumerable<CommsSettings> Discovery()
		{
			return ConnectionRegulator.Instance.DiscoverDevices();
		}

		#region ICameraOps implementation

		protected override void ConnectToCamera()
		{
			try
			{
				// On connect, all tags created must refresh their values to illustrate empty values due to no communications
				UpdateTagsAfterDisconnection();

				// With no TCP settings nothing is opened and the status is left as it was.
				if (_tcpCommsSettings != null) // Not a server device, is a camera device
				{
					// When Use is false no connection is opened, and the IsConnected block below
					// depends on the existing status.
					if (_tcpCommsSettings.Use)
					{
						_cameraInfo = _regulator.OpenConnection(_tcpCommsSettings.DeviceIPAddress);
						if (_cameraInfo == null)
						{
							_connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.ConnectionError;
							return; // Problem connecting (or not connected), let's exit here
						}
						_connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.Connected;

						// Saved settings are loaded once, keyed by camera id and falling back to
						// the current defaults; later reconnects keep the in-memory settings.
						if (_isDefaultSettings)
						{
							_settings = Settings.FromFile(SettingsPath, _cameraInfo.CameraId, new Settings(_cameraSettings));
							_isDefaultSettings = false;
							_cameraSettings = _settings.CameraSettings;
						}
					}

					if (IsConnected)
					{
						IntPtr pIrdx = 0;
						BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref pIrdx);

						UInt16 width = 0, height = 0;
						// The real sensor size replaces the 640 × 480 placeholder and sizes both
						// the float buffer and its byte count.
						BelAccess.DDAQ_IRDX_IMAGE_GET_SIZE(pIrdx, ref width, ref height);
						_imageWidth = width;
						_imageHeight = height;
						_imageBufferSize = (uint)(_imageHeight * _imageWidth * 4);
						_imageData = new float[_imageHeight * _imageWidth];

						_calibrationLabel = _cameraInfo.CreateCalibrationLabel();

						BelAccess.DDAQ_IRDX_OBJECT_SET_EMISSIVITY(pIrdx, 1.0f); // We manually handle emissivty

						// Configure camera to the values passed up in Settings
						SetNucState(_settings.NucState); // [Enable | Disable] NUC Shutter as necessary
						// Applies the saved interval; its due time of 0 triggers an immediate NUC
						// when the state is Enable.
						SetAutomaticTimeNuc(_settings.NucTime);
						// Off selects the fixed correction with 0 °C on the camera side.
						SetCameraAmbientTempCorrection(BackgroundMode.Off);

						// Camera temperature is read before InitTemperatureCorrection because the
						// lookup table is built with it.
						_cameraTemperatureC = GetCameraTemperature();
						_frameRate = GetFrameRate();
						InitTemperatureCorrection();
					}
				}
			}
			catch (Exception ex)
			{
				// Any exception during connect marks the status ConnectionError and is logged, not
				// rethrown.
				_connectionStatus = DeviceLevel1Enumerations.ConnectionStatus.ConnectionError;
				DalneTec.Common.ErrorLogService.Error(GetType(), "Error on connect", ex, "ConnectToCamera");
			}
		}

		protected override void DisconnectFromCamera()
		{
			try
			{
				if (_nucTimer != null)
				{
					// Disposing before closing stops further NUC scheduling; a later SetNucState
					// or SetAutomaticTimeNuc creates a new timer.
					_nucTimer.Dispose();
					_nucTimer = null;
				}

				_regulator.CloseConnection(_tcpCommsSettings.DeviceIPAddress);
			}
			catch (Exception ex)
			{
				ErrorLogService.Error(GetType(), "Error on disconnect", ex, "DisconnectFromCamera");
			}
		}

		/// <summary>
		/// Waits up to 3000 ms for the frame event, and any wait result other than DDAQ_OK counts
		/// as a timeout and a lost connection. Each native step that fails returns false before
		/// frame is written.
		/// </summary>
		protected unsafe override bool ReadFrame(ImageFrame frame)
		{
			// Wait for the image available message
			if (BelAccess.WaitForSingleObject(_hStreamEvent, 3000) == BelAccess.DDAQ_OK)
			{
				// Update the latest image data in memory off the camera
				var errorCode = BelAccess.DDAQ_DEVICE_DO_UPDATEDATA(_cameraInfo.DeviceNumber);
				if ((ushort)errorCode != BelAccess.DDAQ_OK)
					return false;

				// Get frame data from the camera
				errorCode = BelAccess.DDAQ_IRDX_PIXEL_GET_DATA(_pStreamIrdx, _imageData, _imageBufferSize);
				if ((ushort)errorCode != BelAccess.DDAQ_OK)
					return false;

				// Allow for the next image capture to occur
				errorCode = BelAccess.DDAQ_DEVICE_DO_ENABLE_NEXTMSG(1);
				if ((ushort)errorCode != BelAccess.DDAQ_OK)
					return false;

				// Process incoming frame data and bulk copy into frame.FrameData
				var imageLen = frame.FrameData.Length;
				fixed (float* pSource = _imageData)
				fixed (ushort* pDest = frame.FrameData.RawValues)
				{
					imageLen = imageLen / 8; // Deal with 8 communication words per iteration
					var pSourceTemp = pSource;
					var pDestTemp = pDest;
					for (var i = 0; i < imageLen; i++)
					{
						//Load two Vectors
						Vector128<Single> raw1 = Sse.LoadVector128(pSourceTemp);
						pSourceTemp += 4; //Advances by 16 bytes (4xfloat)
						Vector128<Single> raw2 = Sse.LoadVector128(pSourceTemp);
						// Conversion rounds to nearest, ties to even, under the default rounding
						// mode, and the pack clamps to 0–65535: 23.6 becomes 24, -5.2 becomes 0,
						// 70000.0 becomes 65535.
						Vector128<Int32> result1 = Sse2.ConvertToVector128Int32(raw1); //cast floats to integers with saturation
						pSourceTemp += 4;
						Vector128<Int32> result2 = Sse2.ConvertToVector128Int32(raw2);
						Vector128<UInt16> result3 = Sse41.PackUnsignedSaturate(result1, result2); //Stuff both vectors in a single one and convert to UInt16 along the way.
						Sse2.Store(pDestTemp, result3); //Store fused vector
						pDestTemp += 8; //Advance 8 UInt16 per source iteration
					}
				}

				return true;
			}
			else // Timeout
			{
				// A missed frame event reports the connection as lost.
				OnConnectionLost();
				return false;
			}
		}

		#endregion

		#region Private Methods

		private void SetCameraAmbientTempCorrection(BackgroundMode backgroundMode)
		{
			if (IsConnected)
			{
				// Manual selects CORR_TCAM; Off and any other mode select CORR_FIX, and Off also
				// sends 0 instead of the stored background temperature.
				BelAccess.DDAQ_AMBIENTTEMP_CORRMODE mode = BelAccess.DDAQ_AMBIENTTEMP_CORRMODE.CORR_TCAM;
				if (backgroundMode != BackgroundMode.Manual)
					mode = BelAccess.DDAQ_AMBIENTTEMP_CORRMODE.CORR_FIX;

				var temp = (float)_settings.BackgroundTemperatureC;
				if (backgroundMode == BackgroundMode.Off)
					temp = 0;

				IntPtr pIrdx = 0;
				BelAccess.DDAQ_DEVICE_GET_IRDX(_cameraInfo.DeviceNumber, ref pIrdx);
				BelAccess.DDAQ_IRDX_OBJECT_SET_AMBIENTTEMP_CORR(pIrdx, mode, temp);
			}
		}

		private void SetIPAddressToCamera(bool isDhcp, System.Net.IPAddress ipAddress, System.Net.IPAddress subnetMask)
		{
			// The same address as configured needs no change; disconnected cameras are also left
			// unchanged.
			if (ipAddress.Equals(_tcpCommsSettings.DeviceIPAddress))
			{
				return;
			}

			if (IsConnected)
			{
				try
				{
					// Close down the device
					StopStreaming();
					DisconnectFromCamera();

					BelAccess.DDAQ_ERROR errorCode;
					if (isDhcp)
						errorCode = BelAccess.DDAQ_SET_DEVICE_IP_AUTO(_cameraInfo.CameraId);
					else
						errorCode = BelAccess.DDAQ_SET_DEVICE_IP_STATIC(_cameraInfo.CameraId, ipAddress.ToString(), subnetMask.ToString(), "0.0.0.0");

					// Only a successful change updates the stored mode, address and mask; on
					// failure the old settings are kept.
					if ((ushort)errorCode == BelAccess.DDAQ_OK)
					{
						_tcpCommsSettings.DeviceIPMode = isDhcp ? IPMode.AutoIP : IPMode.Static;
						_tcpCommsSettings.DeviceIPAddress = ipAddress;
						_tcpCommsSettings.DeviceSubnetMask = subnetMask;

						_tcpCommsSettings.Use = false; // Turn off "use" comms settings to force rediscovery
						Disconnect();
					}
				}
				catch (Exception ex)
				{
					ErrorLogService.Error(GetType(), "Error setting IP address", ex, "SetIPAddressToCamera");
				}
			}
		}

		private void NucTimer(object state)
		{
			// Runs on a thread-pool thread and fires the shutter only while the stored state is
			// Enable, so Disable and Inhibit silence the timer without disposing it.
			if (_settings.NucState == DeviceCameraLevel2Enumerations.NucState.Enable)
				NucNow(true);
		}

		private void InitTemperatureCorrection()
		{
			// The calibration label is passed as both label arguments; it and the image size must
			// already have been set by ConnectToCamera.
			_temperatureCorrection = TemperatureCorrectionFactory.GetTemperatureCorrectionInstance(_settings.CameraType, _calibrationLabel, _calibrationLabel, (int)_imageWidth, (int)_imageHeight);
			_temperatureCorrection.SetRawInputModifiers(1, 1, false, 0);
			// Built from the stored emissivity and background settings and the camera temperature
			// read at connect, then copied into _lutBuffer.
			_frameLUT = new TemperatureLUT(_temperatureCorrection, _settings.Emissivity,
				_settings.BackgroundTemperatureC, _settings.BackgroundMode, _cameraTemperatureC);
			_frameLUT.CopyLut(ref _lutBuffer);
		}

		#endregion

		#region Unused

		protected override CameraFeatureFlags GetCameraFeatures()
		{
			return CameraFeatureFlags.None;
		}

		#endregion
	}
}
