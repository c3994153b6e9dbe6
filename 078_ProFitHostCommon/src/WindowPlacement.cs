using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using System.Text;
using System.IO;
using System.Xml;

namespace ProFit.Host.Common
{
	public static class WindowPlacement
	{
		private static Encoding encoding = new UTF8Encoding();
		private static XmlSerializer serializer = new XmlSerializer(typeof(WINDOWPLACEMENT));

		/// <summary>
		/// Sets The Location of the window to the desired location on the screen.
		/// </summary>
		/// <param name="hWnd">Handle to the window whose show state is to be set.</param>
		/// <param name="lpwndpl">Pointer to a WINDOWPLACEMENT structure that specifies the new show state and window positions.</param>
		/// <returns>If the function succeeds, the return value is nonzero.</returns>
		[DllImport("user32.dll")]
		private static extern bool SetWindowPlacement(IntPtr hWnd, [In] ref WINDOWPLACEMENT lpwndpl);


		/// <summary>
		/// Gets the Location of the window .
		/// </summary>
		/// <param name="hWnd">Handle to the window whose show state is to be retrieved.</param>
		/// <param name="lpwndpl">Pointer to a WINDOWPLACEMENT structure that receives the show state and position information.</param>
		/// <returns>If the function succeeds, the return value is nonzero.</returns>
		/// <remarks>
		/// See MSDN documentation for SetWindowPlacement and WINDOWPLACEMENT for more information.
		/// </remarks>
		[DllImport("user32.dll")]
		private static extern bool GetWindowPlacement(IntPtr hWnd, out WINDOWPLACEMENT lpwndpl);

		/// <summary>
		/// Show-state values passed in WINDOWPLACEMENT.showCmd.
		/// </summary>
		private const int SW_SHOWNORMAL = 1;

		private const int SW_SHOWMINIMIZED = 2;

		[DllImport("User32.dll")]
		public static extern uint GetDpiForWindow([In] IntPtr hwnd);

		[DllImport("User32.dll")]
		public static extern uint GetDpiForSystem();

		public static bool IsOSWindows10AnniversaryUpdateOrNewer
		{
			get { return Environment.OSVersion.Version >= new Version(10, 0, 14393); }
		}

		/// <summary>
		/// Null or empty XML leaves the window at its default position.
		/// </summary>
		public static void SetPlacement(IntPtr windowHandle, string placementXml)
		{
			if (string.IsNullOrEmpty(placementXml))
			{
				return;
			}

			WINDOWPLACEMENT placement;
			byte[] xmlBytes = encoding.GetBytes(placementXml);

			try
			{
				using (MemoryStream memoryStream = new MemoryStream(xmlBytes))
				{
					placement = (WINDOWPLACEMENT)serializer.Deserialize(memoryStream);
				}

				// SetWindowPlacement requires length to match the structure size; the stored XML
				// value is not relied on.
				placement.length = Marshal.SizeOf(typeof(WINDOWPLACEMENT));
				placement.flags = 0;
				// A window saved while minimized is restored as normal so it does not reopen
				// minimized.
				placement.showCmd = (placement.showCmd == SW_SHOWMINIMIZED ? SW_SHOWNORMAL : placement.showCmd);
				SetWindowPlacement(windowHandle, ref placement);
			}
			catch (InvalidOperationException)
			{
				// Parsing placement XML failed. Fail silently.
			}
		}

		/// <summary>
		/// Returns the placement as UTF-8 XML for SetPlacement to read back.
		/// </summary>
		public static string GetPlacement(IntPtr windowHandle)
		{
			WINDOWPLACEMENT placement = new WINDOWPLACEMENT();
			GetWindowPlacement(windowHandle, out placement);

			// Since the change of DPI awareness in Profit 14.1, the window placement will correspond to the adjusted size depends on the display scaling.
			// This will cause Profit do not open to the previous postion in next open. This bug was not found in Profit C5.5, which has High_DPI_AWARENESS setted.
			// To solve this, we unScale placement.normalPosition to ensure that Profit opens to its previous position.
			// Only apply in windows 10 Anniversary Update or newer
			if (IsOSWindows10AnniversaryUpdateOrNewer)
			{
				// GetDpiForWindow and GetDpiForSystem exist only from that Windows build on, hence
				// the version check.
				uint dpiOfWindow = GetDpiForWindow(windowHandle);
				uint dpiOfSystem = GetDpiForSystem();
				// Width is divided by the window-to-system DPI ratio; e.g. a 1500-pixel width at
				// 144 DPI window and 96 DPI system becomes 1000. Left and Top are unchanged.
				placement.normalPosition.Right = placement.normalPosition.Left + (int)((placement.normalPosition.Right - placement.normalPosition.Left) / ((double)dpiOfWindow / dpiOfSystem));
				placement.normalPosition.Bottom = placement.normalPosition.Top + (int)((placement.normalPosition.Bottom - placement.normalPosition.Top) / ((double)dpiOfWindow / dpiOfSystem));
			}

			using (MemoryStream memoryStream = new MemoryStream())
			{
				using (XmlTextWriter xmlTextWriter = new XmlTextWriter(memoryStream, Encoding.UTF8))
				{
					serializer.Serialize(xmlTextWriter, placement);
					byte[] xmlBytes = memoryStream.ToArray();
					return encoding.GetString(xmlBytes);
				}
			}
		}
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct RECT
	{
		public int Left;

		public int Top;

		public int Right;

		public int Bottom;

		public RECT(int left, int top, int right, int bottom)
		{
			Left   = left;
			Top    = top;
			Right  = right;
			Bottom = bottom;
		}
	}

	[Serializable]
	[StructLayout(LayoutKind.Sequential)]
	public struct POINT
	{
		public int X;

		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}
	}
}
