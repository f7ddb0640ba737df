using System.Runtime.InteropServices;
namespace DalneTec.Common
{
	/// <summary>
	/// Native POINT structure, in pixels.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int x;
		public int y;
	}
}
