using System;
using System.Runtime.InteropServices;

namespace DalneTec.Common
{
	/// <summary>
	/// Native POINT structure of a window placement, in monitor coordinates.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct MONITORPOINT
	{
		public int X;
		public int Y;
	}
}
