/*
 * Declares three user32 imports for reading keyboard focus and key state.
 */
using System;
using System.Runtime.InteropServices;

namespace WinApi
{
	public static class Win32
	{
		[DllImport("user32.dll")]
		public static extern IntPtr GetFocus();

		[DllImport("user32.dll")]
		public static extern bool GetKeyboardState(byte[] lpKeyState);

		[DllImport("user32.dll")]
		public static extern short GetKeyState(int nVirtKey);
	}
}
