/*
 * Declares the Windows wait result codes and imports kernel32's WaitForSingleObject, which the CAN
 * receive loop uses to block on the receive port's event handle.
 */
using System;
using System.Runtime.InteropServices;

namespace VectorComm
{
	public enum WaitResult : int
	{
		WAIT_OBJECT_0 = 0,
		WAIT_ABANDONED = 0x80,
		WAIT_TIMEOUT = 0x0102,
		INFINITE = 0xFFFF,
		WAIT_FAILED = 0x0FFFFFFF,
	}


	public static class NativeMethods
	{
		[DllImport("kernel32", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
		internal static extern int WaitForSingleObject(IntPtr hHandle, int dwMilliseconds);
	}
}
