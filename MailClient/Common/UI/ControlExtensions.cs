using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace MailClient.Common.UI
{
	public static class ControlExtensions
	{
		/// <summary>
		/// True only when the program runs on macOS.
		/// </summary>
		public static bool IsRunningOnMac(this Control control)
		{
			return RuntimeInformation.IsOSPlatform(OSPlatform.OSX);
		}
	}
}
