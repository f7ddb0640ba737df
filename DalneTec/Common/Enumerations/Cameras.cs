namespace DalneTec.Common.Enumerations
{
	/// <summary>
	/// Type of devices. Which device is being used, can be determined via this value.
	/// </summary>
	public enum Cameras
	{
		/// <summary>
		/// Arc camera
		/// </summary>
		ARC = 1,

		/// <summary>
		/// FTIR camera
		/// </summary>
		NIR = 2,

		/// <summary>
		/// Arc Borescope camera
		/// </summary>
		ARCBorescope = 3,

		/// <summary>
		/// Agilicam Pemtex NIR2K camera.
		/// </summary>
		NIR2K = 30,

		/// <summary>
		/// Agilicam Pemtex NIR2K camera model 656.
		/// </summary>
		NIR656 = 31,

		/// <summary>
		/// Cedip Titanium 640 MIR Camera
		/// </summary>
		MIR640 = 40,

		/// <summary>
		/// Cedip Titanium-G 640 MIR Camera
		/// </summary>
		MIRB640 = 41,

		/// <summary>
		/// SDS MWIR Camera
		/// </summary>
		MWIRSDS = 42,

		/// <summary>
		/// FTIEA camera
		/// </summary>
		FTIEA = 4,

		/// <summary>
		/// The LWIR 640 camera
		/// </summary>
		LWIR640 = 50,

		/// <summary>
		/// A virtual camera device used to simulate camera input.
		/// </summary>
		CameraSimulator = 6,

		/// <summary>
		/// SierraDevices 640 camera.
		/// </summary>
		SDS640 = 10,

		/// <summary>
		/// A virtual camera device used to display previously recorded data.
		/// </summary>
		PlaybackDevice = 7,

		/// <summary>
		/// A device that is not any kind of camera.
		/// </summary>
		CommonCamera = 5,

		/// <summary>
		/// Bel thermal cameras, reached through the DDAQ library.
		/// </summary>
		BelCamera = 60,

		/// <summary>
		/// The Bel HyperCam model, the subtype its discovery reports.
		/// </summary>
		HyperCam = 61,

		/// <summary>
		/// NIR cameras whose calibration is a text label (Ftie1000 format); Eber is the Basler
		/// scout camera of this kind.
		/// </summary>
		CAM2K = 20,
		Nirvana = CAM2K,
		Eber = CAM2K,

		/// <summary>
		/// NIR cameras whose calibration is a binary block read from the camera.
		/// </summary>
		CAM2K_UVEXT = 21,
		NirvanaPv2 = CAM2K_UVEXT,
		Eber_klsvn = CAM2K_UVEXT,

		/// <summary>
		/// The 656x492 NIR camera, named so by its binary calibration block.
		/// </summary>
		SmartEyeNIR = 22,
		NirvanaSCL = SmartEyeNIR,
		AlsaVio = SmartEyeNIR,

		/// <summary>
		/// The camera type is not known, as for a file opened without its device.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// The glass furnace camera of the glass batch view.
		/// </summary>
		Glass = 70,

		/// <summary>
		/// The standard device, left out of the device browser.
		/// </summary>
		STD = 72,

		Mellor = 80,
		Kirchoff = 81,
		Richardson = 82,
		Newton = 83,
		Hertz = 84,
		Doyle = 85,
		Moliere = 86,
		FTIE = 87,
		CEDX = 88,
		NIR3XR = 89,
		LWIR = 90,
		MIRPlus = 91,
		MIRPlusBroadband = 92,
		MWIRSFPA = 93,
		Vendor,
		L_300,
		DALTATO_320,
		DALTATO_160,
		Dex_VGA,
		Dex_VGA_X16,
		Dex_II,
		Dex_III,
		// Cores of other makers that the view models check for; no plug-in here reports them.
		FLIR,
		FLIROnNECTherma,
		FLIRNat,
		SVIROnNECTherma,
		SVIR365,
		VirtualThermal,
		USLIStream,
		Lepton,
		Tau,
		PowerVisionOmegaHDSI,
		// A safety camera sub type; the online service never lists it.
		SafetyCam
	}
}
