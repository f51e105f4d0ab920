using System;
using System.Runtime.InteropServices;
using System.Net;

namespace Valnelix.Util
{
	/// <summary>
	/// Thin wrapper over User32, WinHTTP and IP Helper calls. The window helper swallows every
	/// exception, so a bad handle leaves the window as it was.
	/// </summary>
	public class PWWin32
	{
		// Constants
		private const int WM_SYSCOMMAND = 274;
		private const int SC_CLOSE = 61536;

		private const int SW_HIDE = 0;
		private const int SW_SHOWNORMAL = 1;
		private const int SW_SHOWMINIMIZED = 2;
		private const int SW_SHOWMAXIMIZED = 3;
		private const int SW_SHOWNOACTIVATE = 4;
		private const int SW_RESTORE = 9;
		private const int SW_SHOWDEFAULT = 10;

		public const int WINHTTP_ACCESS_TYPE_DEFAULT_PROXY = 0;			// Default proxy configuration - maps to INTERNET_OPEN_TYPE_PRECONFIG
		public const int WINHTTP_ACCESS_TYPE_NO_PROXY = 1;
		public const int WINHTTP_ACCESS_TYPE_NAMED_PROXY = 3;

		//
		// WINHTTP_AUTOPROXY_OPTIONS
		//
		public const int WINHTTP_AUTOPROXY_AUTO_DETECT = 0x00000001;  // use WPAD protocol
		public const int WINHTTP_AUTOPROXY_CONFIG_URL = 0x00000002;   // use PAC from URL
		public const int WINHTTP_AUTOPROXY_RUN_INPROCESS = 0x00010000;   // hosting process can provide script (and can OOP script)
		public const int WINHTTP_AUTOPROXY_RUN_OUTPROCESS_ONLY = 0x00020000;  // hosting process cannot provide script (WinHttp OOP)

		// WINHTTP_AUTO_DETECT_TYPE_ flags (WinHttp only)
		// Constants
		public const int WINHTTP_AUTO_DETECT_TYPE_DHCP = 0x00000001;
		public const int WINHTTP_AUTO_DETECT_TYPE_DNS_A = 0x00000002;

		// Structures
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WINHTTP_AUTOPROXY_OPTIONS
		{
			[MarshalAs(UnmanagedType.U4)]
			public Int32 dwFlags; // Flags identify which values below are specified
			[MarshalAs(UnmanagedType.U4)]
			public Int32 dwAutoDetectFlags; // These are a currently mutually exclusive set of flags
			public string lpszAutoConfigUrl; // Used only with WINHTTP_AUTOPROXY_CONFIG URL, but will be used by WINHTTP_AUTOPROXY_AUTO_DETECT
			public IntPtr lpvReserved;  // Do not use
			[MarshalAs(UnmanagedType.U4)]
			public Int32 dwReserved;    // Do not use
			public Boolean fAutoLoginIfChallenged; // Only used by Win.Net OOP AND specifies the Autologon policy for handling
			// WWW (currently ignored) and Proxy (used) authentication challenges.  Do not use in IE
		}
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct WINHTTP_PROXY_INFO
		{
			[MarshalAs(UnmanagedType.U4)]
			public Int32 dwAccessType;
			public string lpszProxy;       // used for named proxy
			public string lpszProxyBypass; // NULL terminated, Space separated list of servers for which the proxy will not be used.
		}

		// Functions
		[DllImport("User32", EntryPoint = "SendMessage")]
		private static extern bool SendMessage(IntPtr hWnd, UInt32 Msg, Int32 wParam, Int32 lParam);
		[DllImport("User32", EntryPoint = "ShowWindow")]
		private static extern bool ShowWindow(IntPtr hwnd, Int32 nCmdShow);
		[DllImport("User32", EntryPoint = "ShowWindowAsync")]
		private static extern bool ShowWindowAsync(IntPtr hwnd, Int32 nCmdShow);
		[DllImport("User32", EntryPoint = "SetForegroundWindow")]
		private static extern bool SetForegroundWindow(IntPtr hwnd);
		[DllImport("User32", EntryPoint = "ActivateWindow")]
		private static extern bool ActivateWindow(IntPtr hwnd);
		[DllImport("User32", EntryPoint = "IsIconic")]
		private static extern bool IsIconic(IntPtr hWnd);
		[DllImport("User32", EntryPoint = "IsZoomed")]
		private static extern bool IsZoomed(IntPtr hWnd);

		[DllImport("winhttp.dll", EntryPoint = "WinHttpGetProxyForUrl", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern Boolean WinHttpGetProxyForUrl(
			IntPtr hSession,
			String lpcwszUrl,
			ref WINHTTP_AUTOPROXY_OPTIONS pAutoProxyOptions,
			ref WINHTTP_PROXY_INFO pProxyInfo
		);

		[DllImport("winhttp.dll", EntryPoint = "WinHttpOpen", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr WinHttpOpen(String pwszUserAgent,
					int dwAccessType,
					IntPtr pwszProxyName,
					IntPtr pwszProxyBypass,
					int dwFlags);

		[DllImport("winhttp.dll", EntryPoint = "WinHttpCloseHandle", CharSet = CharSet.Unicode, SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern Boolean WinHttpCloseHandle(IntPtr hInternet);

		/// <summary>
		/// SendARP returns 0 on success and a Win32 error code otherwise.
		/// </summary>
		[DllImport("iphlpapi.dll", ExactSpelling = true, CharSet = CharSet.Unicode)]
		public static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

		/// <summary>
		/// Brings the window forward first, then restores it unless it is maximized. A maximized
		/// window keeps its size; a minimized or normal one goes back to its restored placement.
		/// </summary>
		public static void BringWindowToFront(IntPtr hwnd)
		{
			try
			{
				PWWin32.SetForegroundWindow(hwnd);
				if(!IsZoomed(hwnd))
				{
					// ShowWindowAsync posts the request and returns without waiting for the target
					// window's thread.
					ShowWindowAsync(hwnd, SW_RESTORE);
				}
				ActivateWindow(hwnd);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Returns the six-byte hardware address for an IPv4 host on the local network, or null for
		/// any non-zero result from SendARP.
		/// </summary>
		public static byte[] GetMacUsingARP(IPAddress ip)
		{
			byte[] macAddr = new byte[6];
			// This length is in/out: the buffer size going in, and the count of bytes written
			// coming back.
			uint macAddrLen = (uint)macAddr.Length;

			// IPAddress.Address gives the IPv4 bytes in network order, which is the form SendARP
			// takes, and it throws for an IPv6 address. A source of 0 lets Windows pick the
			// interface.
			int result = PWWin32.SendARP((int)ip.Address, 0, macAddr, ref macAddrLen);

			return result == 0 ? macAddr : null;
		}
	}
}
