/*
 * Window placement data in sequential layout, which keeps field order for native calls, and marked
 * Serializable so it can be saved.
 */
using System;
using System.Runtime.InteropServices;

namespace DalneTec.Common
{
	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct WINDOWPLACEMENT
	{
		public int length;
		public int flags;
		public int showCmd;
		public MONITORPOINT minPosition;
		public MONITORPOINT maxPosition;
		public MONITORRECT normalPosition;
	}
}
