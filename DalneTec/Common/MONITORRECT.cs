using System;
using System.Runtime.InteropServices;

namespace DalneTec.Common
{
	/// <summary>
	/// Native RECT structure of a window placement, in monitor coordinates.
	/// </summary>
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct MONITORRECT
	{
		public int Left;
		public int Top;
		public int Right;
		public int Bottom;
	}
}
