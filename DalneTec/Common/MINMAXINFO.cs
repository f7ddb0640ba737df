/*
 * Five POINT fields in sequential layout, so memory order matches declaration order for native
 * interop.
 */
using System.Runtime.InteropServices;
namespace DalneTec.Common
{
	[StructLayout(LayoutKind.Sequential)]
	public struct MINMAXINFO
	{
		public POINT ptReserved;
		public POINT ptMaxSize;
		public POINT ptMaxPosition;
		public POINT ptMinTrackSize;
		public POINT ptMaxTrackSize;
	}
}
