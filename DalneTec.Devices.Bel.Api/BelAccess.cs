/*
 * Declares the P/Invoke entry points of the DDAQ library and three kernel32 event functions, so
 * managed camera code can list, open, start and stop devices, read frame data and change
 * acquisition settings. Device calls are keyed by a uint device number, while the DDAQ_IRDX_*
 * calls take an IntPtr handle of the kind DDAQ_DEVICE_GET_IRDX writes out. Every DDAQ call returns
 * a DDAQ_ERROR code for the caller to test.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace DalneTec.Devices.Bel.Api
{
	/// <summary>
	/// Calls into the camera's DDAQ library (DIASDAQ.dll) and the Win32 events it signals
	/// frames with.
	/// </summary>
	internal static class BelAccess
	{
		/// <summary>
		/// DllImport resolves the library by this name on the first call, and throws
		/// DllNotFoundException there if it cannot be loaded.
		/// </summary>
		private const string DdaqDll = "DIASDAQ.dll";

		/// <summary>
		/// Zero means success; a DDAQ_ERROR result can be compared with it by casting, since that
		/// enum names no values.
		/// </summary>
		public const ushort DDAQ_OK = 0;

		/// <summary>
		/// With no named members and a uint base, any 32 bit code the library returns fits
		/// unchanged.
		/// </summary>
		public enum DDAQ_ERROR : uint { }

		/// <summary>
		/// Members take 0, 1, 2… in declaration order and that number is what the native side
		/// receives, so reordering or inserting members in these enums changes what is sent.
		/// </summary>
		public enum DDAQ_TEMPUNIT { C, F, K, R }

		public enum DDAQ_MOTORFOCUS { STOP, NEAR_STEP, FAR_STEP }

		public enum DDAQ_SHUTTERTRIGGER { NO, SW }

		public enum DDAQ_AMBIENTTEMP_CORRMODE { CORR_FIX, CORR_TCAM }

		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_SET_TEMPUNIT(DDAQ_TEMPUNIT unit);
		/// <summary>
		/// The XML arrives as ANSI text in buffer; bufferSize has to match the StringBuilder's
		/// capacity, and the bools marshal as 4 byte Win32 BOOLs.
		/// </summary>
		[DllImport(DdaqDll, CharSet = CharSet.Ansi)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_LIST_XML(bool all, bool detailed, StringBuilder buffer, uint bufferSize);
		/// <summary>
		/// The library writes the free number back through the ref parameter.
		/// </summary>
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_FIND_FREE_DEVICENO(bool ethernet, ref uint deviceNumber);
		[DllImport(DdaqDll, CharSet = CharSet.Ansi)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_OPEN_INTERFACE(uint deviceNumber, string address, string options);
		[DllImport(DdaqDll, CharSet = CharSet.Ansi)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_OPENSIMULATION(uint deviceNumber, string fileName);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_CLOSE(uint deviceNumber);
		[DllImport(DdaqDll, CharSet = CharSet.Ansi)] public static extern DDAQ_ERROR DDAQ_DEVICE_GET_INFORMATIONSTRING(uint deviceNumber, StringBuilder buffer, uint bufferSize);
		/// <summary>
		/// The handle is written through ref and is the one the DDAQ_IRDX_* calls below take.
		/// </summary>
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_GET_IRDX(uint deviceNumber, ref IntPtr irdx);
		/// <summary>
		/// Both values are written by the library; valid marshals as a 4 byte BOOL.
		/// </summary>
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_GET_CAMERATEMP(uint deviceNumber, ref float temperature, ref bool valid);
		/// <summary>
		/// Takes an event handle such as CreateEvent returns.
		/// </summary>
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_SET_MSGHEVENT(uint deviceNumber, IntPtr eventHandle);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_START(uint deviceNumber);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_STOP(uint deviceNumber);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_UPDATEDATA(uint deviceNumber);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_ENABLE_NEXTMSG(uint deviceNumber);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_SHUTTERPROC(uint deviceNumber);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_DEVICE_DO_MOTORFOCUS(uint deviceNumber, DDAQ_MOTORFOCUS motorFocus);
		[DllImport(DdaqDll, CharSet = CharSet.Ansi)] public static extern DDAQ_ERROR DDAQ_SET_DEVICE_IP_AUTO(string cameraId);
		[DllImport(DdaqDll, CharSet = CharSet.Ansi)] public static extern DDAQ_ERROR DDAQ_SET_DEVICE_IP_STATIC(string cameraId, string address, string subnetMask, string gateway);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_IMAGE_GET_SIZE(IntPtr irdx, ref ushort width, ref ushort height);
		/// <summary>
		/// The float array is pinned for the call and filled in place; bufferSize tells the library
		/// how much room it has.
		/// </summary>
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_PIXEL_GET_DATA(IntPtr irdx, float[] data, uint bufferSize);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_ACQUISITION_GET_FRDIVIDER(IntPtr irdx, ref ushort divider);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_ACQUISITION_SET_FRDIVIDER(IntPtr irdx, ushort divider);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_ACQUISITION_GET_MOTOR_FOCUS_POSITION(IntPtr irdx, ref ushort position, ref ushort unknown);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_ACQUISITION_GET_SHUTTERTRIGGER(IntPtr irdx, ref DDAQ_SHUTTERTRIGGER trigger);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_ACQUISITION_SET_SHUTTERTRIGGER(IntPtr irdx, DDAQ_SHUTTERTRIGGER trigger);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_OBJECT_SET_EMISSIVITY(IntPtr irdx, float emissivity);
		[DllImport(DdaqDll)] public static extern DDAQ_ERROR DDAQ_IRDX_OBJECT_SET_AMBIENTTEMP_CORR(IntPtr irdx, DDAQ_AMBIENTTEMP_CORRMODE mode, float temperature);

		/// <summary>
		/// CharSet.Unicode binds CreateEventW and marshals name as UTF-16; IntPtr.Zero means
		/// failure, and manualReset false gives an event that resets after releasing one wait.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)] public static extern IntPtr CreateEvent(IntPtr attributes, bool manualReset, bool initialState, string name);
		/// <summary>
		/// Returns 0 when signalled and 0x102 on timeout; 0xFFFFFFFF waits without limit.
		/// </summary>
		[DllImport("kernel32.dll")] public static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);
		/// <summary>
		/// Each handle from CreateEvent needs one CloseHandle to release it.
		/// </summary>
		[DllImport("kernel32.dll")] public static extern bool CloseHandle(IntPtr handle);
	}
}
