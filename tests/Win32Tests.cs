using System.Diagnostics;
using WinApi;
using Xunit;

public class Win32Tests
{
	private static void Xdotool(string args)
	{
		using var process = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false });
		process.WaitForExit();
		Assert.Equal(0, process.ExitCode);
	}

	// A key held on the X display reads as down (high bit) for its virtual-key code and not for
	// another, in GetKeyState and GetKeyboardState alike, and as up before and after. Right-hand
	// modifiers go by keycode (Xvfb's evdev map): by name xdotool also presses the left one.
	[Theory]
	[InlineData("Shift_L", 0xA0, 0xA1)]
	[InlineData("62", 0xA1, 0xA0)]
	[InlineData("62", 0x10, 0x11)]
	[InlineData("105", 0xA3, 0xA2)]
	[InlineData("q", 'Q', 'W')]
	[InlineData("7", '7', '8')]
	public void HeldKeyIsDownUntilReleased(string key, int vk, int otherVk)
	{
		// Reading first also keeps a connection open, so Xvfb does not reset when xdotool leaves.
		Assert.True(Win32.GetKeyState(vk) >= 0);
		var state = new byte[256];
		Xdotool("keydown " + key);
		try
		{
			Assert.True(Win32.GetKeyState(vk) < 0);
			Assert.True(Win32.GetKeyState(otherVk) >= 0);
			Assert.True(Win32.GetKeyboardState(state));
			Assert.Equal(0x80, state[vk]);
			Assert.Equal(0, state[otherVk]);
		}
		finally
		{
			Xdotool("keyup " + key);
		}
		Assert.True(Win32.GetKeyState(vk) >= 0);
		Win32.GetKeyboardState(state);
		Assert.Equal(0, state[vk]);
	}
}
