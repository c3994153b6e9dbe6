/*
 * Exposes ntdll's RtlGetVersion, which fills the caller's OSVERSIONINFOEX by reference and returns
 * an NTStatus.
 */
using System.Runtime.InteropServices;
using Vanara.PInvoke;
using static Vanara.PInvoke.Kernel32;

namespace PRINOZO.FCP.Programmers.BLE.WindowsBluetooth
{
	internal static class NativeMethods
	{
		/// <summary>
		/// ExactSpelling stops the runtime from probing A- or W-suffixed entry point names.
		/// </summary>
		[DllImport("ntdll.dll", EntryPoint = "RtlGetVersion", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true)]
		internal static extern NTStatus NtDllRtlGetVersion(ref OSVERSIONINFOEX versionInfo);
	}
}
